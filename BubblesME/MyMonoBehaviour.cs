/*
 * Base behaviour that gives each instance its own messenger for listening, sending and network
 * messages, plus a lazily made unique id and public slots for callbacks and passed-along data.
 * Awake registers the object for skinning when flagged, then calls RegisterMessageListeners, so
 * subclasses add listeners in that hook. OnDestroy tears the messenger down, which ends every
 * listener added through it.
 */
using DraraVel.Eventing;
using DraraVel.Network;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

[Serializable]
public class MyMonoBehaviour : MonoBehaviour
{
    [Header("Skinning")]
    [SerializeField]
    private bool Skinnable;

    /// <summary>
    /// Private and not marked SerializeField, so Unity does not copy it when the object is
    /// instantiated, and a clone makes its own id on first read.
    /// </summary>
    private string Identifier;

    [HideInInspector]
    public MyMonoBehaviour CallbackObject;
    [HideInInspector]
    public string PassThruData;
    [HideInInspector]
    public int Value;
    [HideInInspector]
    public long LongValue;
    [HideInInspector]
    public byte[] ByteArray;

    public System.Action<UnityEngine.Networking.UnityWebRequest> WebResponse;
    public System.Action<Texture2D> GetTextureAction;
    public System.Action<Sprite> GetSpriteAction;

    [HideInInspector]
    public Texture2D FloorPlanTexture;
    [HideInInspector]
    public object TheUIPopup;

    public void AddMessageListener(ODD_EventManager.ManagedEventDelegate a, string filter, string messageType = "", string messageSender = "")
    {
        Messenger.AddMessageListener(a, filter, messageType, messageSender);
    }

    /// <summary>
    /// These wrappers all forward to this instance's messenger with the same arguments and add no
    /// logic of their own.
    /// </summary>
    public void SendMessage(string eventName, params object[] eventParams) => Messenger.SendMessage(eventName, eventParams);
    public void SendMessage(string eventName, string eventType = "", params object[] eventParams) => Messenger.SendMessage(eventName, eventType, eventParams);
    public void SendMessage(string eventName, string eventType = "", string eventSender = "", params object[] eventParams) => Messenger.SendMessage(eventName, eventType, eventSender, eventParams);
    public bool SendMessageImmediate(string eventName, params object[] eventParams) => Messenger.SendMessageImmediate(eventName, eventParams);
    public bool SendMessageImmediate(string eventName, string eventType = "", params object[] eventParams) => Messenger.SendMessageImmediate(eventName, eventType, eventParams);
    public bool SendMessageImmediate(string eventName, string eventType = "", string eventSender = "", params object[] eventParams) => Messenger.SendMessageImmediate(eventName, eventType, eventSender, eventParams);
    public void SendNetworkMessage(string eventName, string eventType = "", params object[] eventParams) => Messenger.SendNetworkMessage(eventName, eventType, eventParams);
    /// <summary>
    /// Reads the value at paramIndex from an event's parameter array as type T.
    /// WallMeasurementButton uses it to read index 2 as a bool.
    /// </summary>
    public T ParseParam<T>(object[] eventParams, int paramIndex) => Messenger.ParseParam<T>(eventParams, paramIndex);

    /// <summary>
    /// Created per instance at field initialisation. A subclass that declares its own field with
    /// new, as WallMeasurementButton does, leaves the wrappers above and the base OnDestroy working
    /// on this base instance.
    /// </summary>
    protected ODD_Messenger Messenger = new ODD_Messenger();
    /// <summary>
    /// Every one of these seven properties returns the same messenger object.
    /// </summary>
    public ODD_Messenger aja => Messenger;
    public ODD_Messenger App => Messenger;
    public ODD_Messenger myevent => Messenger;
    public ODD_Messenger ODD => Messenger;
    public ODD_Messenger ODD_MessengerManaged => Messenger;
    public ODD_Messenger eventManager => Messenger;
    public ODD_Messenger sendMessage => Messenger;

    /// <summary>
    /// Empty by default. Awake calls it once, after skin registration.
    /// </summary>
    protected virtual void RegisterMessageListeners()
    {

    }

    [HideInInspector]
    public FolderEntity TheFolder { get; set; }

    [HideInInspector]
    public WorkspaceOldEntity TheWorkspace { get; set; }
    
    public string UniqueId
    {
        get
        {
            // The id is made lazily on first read and kept after that. A setter value replaces it.
            if (string.IsNullOrEmpty(Identifier))
            {
                // Because the check tests for null or empty, setting UniqueId to an empty string
                // makes the next read generate a new id.
                Identifier = NetIDGen.Instance().nextId().ToString();

                // The tag is overwritten only when it is empty, so existing tags stay.
                if (string.IsNullOrEmpty(gameObject.tag))
                {
                    gameObject.tag = Identifier;
                }
            }
            
			return Identifier;
        }
        set
        {
            // Only the field is replaced. A tag already set from an earlier generated id is left
            // as it was.
            Identifier = value;
        }
    }

    public System.Action<string> ResponseSuccess { get; set; }
    public System.Action<int, string> ResponseFail { get; set; }

    public System.Action TaskSuccessCallback { get; set; }
    public System.Action TaskFailCallback { get; set; }


    /// <summary>
    /// Subclasses that override Awake must call base.Awake, or skin registration and
    /// RegisterMessageListeners are skipped.
    /// </summary>
    public virtual void Awake()
    {
        if (Skinnable)
        {
            // Runs only when Skinnable is ticked in the inspector.
            SkinManager.RegisterSkinnableObject(this.gameObject);
        }
        // the base class registers messages; derived classes should implement the registration function too.
        RegisterMessageListeners();
        // Any handler assigned before Awake runs is dropped here, so WebResponse must be assigned
        // afterwards.
        WebResponse = null;
    }

	/// <summary>
	/// The default does nothing.
	/// </summary>
	public virtual void PassDataBetweenFields(MyMonoBehaviour target)
	{		
	}

    public virtual void Register()
    {

    }

    protected virtual void OnDestroy()
    {
        // Removes every listener added through this messenger when the object is destroyed.
        Messenger.Destroy();
    }
}
