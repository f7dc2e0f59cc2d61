using System;
using UnityEngine;

#pragma warning disable 108

namespace DraraVel.Network
{
    /// <summary>
    /// Holds one identifier in string, Guid and byte-array form. Only valid input fills all three.
    /// </summary>
    public class NetUUID
    {
        private string sID;
        private Guid guid;
        private byte[] ID = new byte[16];

        private NetUUID ()
        {
        }

        public NetUUID (string uuid)
        {
            /** <summary>
             * Assign string value from an outside source.
             * </summary>
             */

            if(Guid.TryParse(uuid, out guid))
            {
                sID = uuid;
                ID = guid.ToByteArray();
            }
        }

        /// <summary>
        /// The array is the Guid's 16 bytes, as ToByteArray gives them. ID keeps the caller's array
        /// itself, not a copy.
        /// </summary>
        public NetUUID(byte[] uuid)
        {
            ID = uuid;

            // A null array, or one that is not 16 bytes long, throws and the exception is
            // swallowed. The string and Guid forms then stay unset.
            try
            {
                guid = new Guid(uuid);

                sID = guid.ToString();
            }
            catch (Exception)
            {
            }
        }

        public NetUUID(Guid uuid)
        {
            /** <summary>
             * Ensures the string value matches the Guid value
             * when we're creating a NetUUID.
             * </summary>
             */

            guid = uuid;
            sID = guid.ToString();
            ID = guid.ToByteArray();
        }

        public Guid ToGUID()
        {
            return guid;
        } 

        public byte[] ToByteArray()
        {
            /** <summary>
             * Returns the equivalent byte[] of the Guid -- used just about everywhere.
             * </summary>
             */

            return ID;
        }

        public override string ToString()
        {
            /** <summary>
             * Equivalent string representation of the NetUUID.  Useful
             * and conveniently certain C# APIs likewise utilize a .ToString()
             * where a NetUUID is designated.
             * </summary>
             */

            return sID;
        }

        /// <summary>
        /// Defers to Equals, which matches only the very same instance, so two NetUUIDs built from
        /// one value compare unequal here.
        /// </summary>
        static public bool operator ==(NetUUID a, object b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            var aIsNull = ReferenceEquals(a, null);
            var bIsNull = ReferenceEquals(b, null);

            if (aIsNull && bIsNull)
            {
                return true;
            }

            if (!aIsNull)
            {
                return a.Equals(b);
            }

            return false;
        }

        static public bool operator !=(NetUUID a, object b)
        {
            return !(a == b);
        }

        static public bool operator ==(NetUUID a, byte[] b)
        {
            var aIsNull = ReferenceEquals(a, null);
            var bIsNull = ReferenceEquals(b, null);

            if (aIsNull && bIsNull)
            {
                return true;
            }

            if (!aIsNull)
            {
                return a.ID.Equals(b);
            }

            return false;
        }

        static public bool operator !=(NetUUID a, byte[] b)
        {
            return !(a == b);
        }

        static public bool operator ==(NetUUID a, string b)
        {
            var aIsNull = ReferenceEquals(a, null);
            // An empty string counts as absent, so a null NetUUID equals both null and "".
            var bIsNull = string.IsNullOrEmpty(b);

            if (aIsNull && bIsNull)
            {
                return true;
            }

            if (!aIsNull)
            {
                return string.Equals(a.sID, b);
            }

            return false;
        }

        static public bool operator !=(NetUUID a, string b)
        {
            return !(a == b);
        }

        static public bool operator ==(NetUUID a, Guid b)
        {
            var aIsNull = ReferenceEquals(a, null);
            var bIsNull = ReferenceEquals(b, null);

            if (aIsNull && bIsNull)
            {
                return true;
            }

            if (!aIsNull)
            {
                return a.guid.Equals(b);
            }

            return false;
        }

        static public bool operator !=(NetUUID a, Guid b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Equality is reference identity only; GetHashCode keeps the default to stay consistent
        /// with that.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    } // end class NetUUID

    /// <summary>
    /// Every field except action is free text; no format is enforced on id, userId or timeStamp.
    /// </summary>
    public class MessagePayloadEntity
    {
        /** <summary>
         * Definition of incoming and outgoing string message payloads.
         * Fields of type(s) system, string, timestamp also USEFUL when developers desire
         * to remote asynchronous tasks to a server.
         *
         * Pythonic payload in JSON representation would look similar as follows:
         *
         * payload = {
         *      "id":"",
         *      "userId":"guid",
         *      "timeStamp":"",
         *      "message":"blah payload",
         *      "action":false
         * }
         *
         * </summary>
         */

        public string id { get; set; }
        public string userId { get; set; }
        public string timeStamp { get; set; }
        public string message { get; set; }
        public bool action { get; set; }
    }


}// DraraVel.Network
