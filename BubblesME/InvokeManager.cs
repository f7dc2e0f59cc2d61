/*
 * Runs timed callbacks picked by name at runtime. Start indexes the inspector list InvokeEvents by
 * Name; InvokeEventByName splits CallbackObject.PassThruData on commas, uses the first piece as
 * that key and passes all pieces plus the entry's start and repeat times to its UnityEvent
 * handler. The handlers store what they need from the arguments and start Unity Invoke or
 * InvokeRepeating on a method named by string, and CancelInvokeByName stops one by passing that
 * same method name through PassThruData.
 */
using System;
using System.Collections.Generic;
using Bubbles;
using Bubbles_ME;
using Newtonsoft.Json;
using DraraVel.Eventing;
using RestIntegration;
using UnityEngine;
using UnityEngine.Events;


[Serializable]
public class InvokeEventInfo
{
    [SerializeField] public string Name;
    [SerializeField] public float StartInvokeTimeInSeconds;
    [SerializeField] public float RepeatInvokeTimeInSeconds;
    /// <summary>
    /// Receives the split argument array, then the start and repeat times in seconds.
    /// </summary>
    [SerializeField] public UnityEvent<string[], float, float> Handler;
}

/// <summary>
/// Base class that supports .Invoke dedicated invoke manager to handle invoking the repeating commands
/// (originaly webcalls) 
/// </summary>
[Serializable]
public class InvokeManager : MyMonoBehaviour
{
    [Header("Subclass Fields")]
    public List<InvokeEventInfo> InvokeEvents;

    /// <summary>
    /// Built in Start; names must be unique because Dictionary.Add throws on a duplicate key.
    /// </summary>
    public Dictionary<string, InvokeEventInfo> InvokeEvents_Dic;

    private string[] Args;
    private InvokeEventInfo InvokeInfo;
    private string UserId;
    private string ProjectId; 
    private float Timer;

    public override void Awake()
    {
        base.Awake();
    }

    // Use this for initialization
    private void Start()
    {
        InvokeEvents_Dic = new Dictionary<string, InvokeEventInfo>();
        foreach (var e in InvokeEvents)
        {
            InvokeEvents_Dic.Add(e.Name, e);
        }
    }

    // Invoke By Name
    public void InvokeEventByName()
    {
        // PassThruData is "eventName,arg1,...", e.g. "GetProjects,42" looks up "GetProjects" and
        // the handler sees args[1] == "42".
        var args = CallbackObject.PassThruData.Split(',');
        if (InvokeEvents_Dic.ContainsKey(args[0]))
        {
            InvokeInfo = InvokeEvents_Dic[args[0]];
            InvokeInfo.Handler.Invoke(args, InvokeInfo.StartInvokeTimeInSeconds, InvokeInfo.RepeatInvokeTimeInSeconds);
        }
        else
        {
            Debug.LogError("InvokeManager - Dictionary does not contain Event Name: [" + args[0] + "]");
        }
    }

    // Cancel Invoke By Name
    public void CancelInvokeByName()
    {
        var methodName = CallbackObject.PassThruData;
        // The name must match the string given to Invoke or InvokeRepeating, such as
        // "ME_FloorPost_TimedOut"; events are not cancelled by their InvokeEvents name.
        CancelInvoke(methodName);
    }

    // Invoke By Name
    public void InvokeGetProjectEvents(string[] args, float startTimeInSeconds, float repeatTimeInSeconds)
    {
        // Needs at least two arguments; the stored id is read by each repeat of
        // WebRequest_ProjectsGet.
        UserId = args[1];
        InvokeRepeating("WebRequest_ProjectsGet", startTimeInSeconds, repeatTimeInSeconds);
    }

    // Invoke Get Floors
    public void InvokeGetFloorsEvents(string[] args, float startTimeInSeconds, float repeatTimeInSeconds)
    {
        ProjectId = args[1];
        InvokeRepeating("WebRequest_FloorsGet", startTimeInSeconds, repeatTimeInSeconds);
    }
    
    // Invoke ME_LostFocus
    public void Invoke_ME_LostFocus(string[] args, float startTimeInSeconds, float repeatTimeInSeconds)
    {
        Timer = repeatTimeInSeconds;
        // Fires once after the repeat time; the start time is not used here.
        Invoke("ME_ReturnToFloorView", repeatTimeInSeconds);
    }

    public void Invoke_ME_LostFocusShowTimer(string[] args, float startTimeInSeconds, float repeatTimeInSeconds)
    {
        InvokeRepeating("ME_LostFocusShowTimer", startTimeInSeconds, repeatTimeInSeconds);
    }

    // Invoke ME_Post_Floor_Plan
    public void Invoke_ME_FloorPlanTimer(string[] args, float startTimeInSeconds, float repeatTimeInSeconds)
    {
        // Keeps firing every repeat interval until CancelInvokeByName("ME_FloorPost_TimedOut") is
        // called.
        InvokeRepeating("ME_FloorPost_TimedOut", startTimeInSeconds, repeatTimeInSeconds);
    }

    public void ME_FloorPost_TimedOut()
    {
        // The popup is hidden before the failure message goes out.
        aja.SendMessage("HidePopup");
        aja.SendMessage("WEBRESPONSE_POST_FLOOR_PLAN_FAIL");
    }

    //Project and Floor Request Calls
    private void WebRequest_ProjectsGet()
    {
        Debug.Log($"Invoke: WebRequest_ProjectGet UserId:[{UserId}] [{DateTime.Now}]");
        string arg = "Projects,GET," + UserId;
    }

    private void WebRequest_FloorsGet()
    {
        string arg = "Floors,GET," + ProjectId;
    }
}
