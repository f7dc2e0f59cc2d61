namespace DraraVel.Network
{

    /** <summary>
     * NetSyncField is an attribute to designate which fields in a <see cref="BaseNetworkObjectController"/>
     * you wish to send to and receive from the network.
     *
     * If a field is designated with an [NetSyncField] tag, it will always
     * be serialized and set properly on the remote client
     * application.
     * </summary>
     *
     *<remarks>
     * <para>A mirrored [NetSyncField] object in a remote client's network session MUST already exist.
     * Otherwise, the deserialization operation will fail with unforseen problems.</para>
     *
     *<para><b>NOTE</b>: you can use all manner of primatives and structures you wish but the UODB.XMLSerializer data 
     * serializer and networking backend DOES NOT support whole array definitions at this 
     * time.  If you wish to serialize an array, you'll have to create or build a network 
     * asset to handle your array objects.  As of yet, the framework does not provide 
     * prefabricated assets of these types.</para>
     *</remarks>
     */

    #region Attributes

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class NetSyncField : System.Attribute
    {
        /// <summary>
        /// AlwaysSerialize will ensure field values are serialized and sent to remote clients
        /// regardless of value change.
        /// </summary>
        public bool AlwaysSerialize { get; set; }
    }
    #endregion

}
