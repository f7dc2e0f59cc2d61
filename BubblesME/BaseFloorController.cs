/*
 * Sets up the floor node. It marks dynamic templates, restores attributes, registers for save
 * events, and records itself both in the node dictionary and in the static Instance, which holds
 * whichever floor last ran Init or Clone.
 */
using System;
using System.Linq;
using Bubbles;
using FendaTo.Framework;
using DraraVel;
using DraraVel.Eventing;
using RestIntegration;
using UnityEngine;
using DraraVel.Utilities;
using UnityEngine.Serialization;

public class BaseFloorController : BaseNodeController
{
    public static BaseFloorController Instance = null;
    
    #region Settings

    public float DefaultCeilingHeight
    {
        // A missing value reads as 0.
        get => GetObjectProperty("DefaultCeilingHeight", 0f, false);
        set => SetObjectProperty("DefaultCeilingHeight", value);
    }

    #endregion

    #region Node Structure

    public static string DefaultControllerType = "Floor";

    public override void Init(BaseFactory factory, string uniqueID = "", string templateName = "", bool newNode = false)
	{
		ControllerType = "FloorBase";
		Instance = this;

		// A template name that contains Dynamic, or an empty one, makes the floor dynamic.
		if (templateName.Contains("Dynamic") || string.IsNullOrEmpty(templateName))
		{
			IsDynamicObject = true;
		}
		 
        // Corrupt attributes only log a warning, and setup continues.
        if (!DeserializeAttributes(Node.Attributes))
        {
            Debug.LogWarning("Attributes Corrupt For Asset: Floor Controller - " + Node.UuId);
        }
		
		//Net Stuff
		SetSyncID(string.IsNullOrEmpty(uniqueID) ? Node?.UuId : uniqueID);

		RegisterEventListeners();
		// Indexed by UniqueId, replacing any earlier entry with the same id.
		BaseNodeDictionary[UniqueId] = this;
		InitComplete = true;
	}

	protected override void RegisterEventListeners()
	{
		Messenger.AddMessageListener(OnSave, "SaveAllNodes");
		// The node saves on the global broadcast and on a save addressed to its own id.
		Messenger.AddMessageListener(OnSave, "SaveNode", UniqueId);
	}

	public override void Clone(BaseNodeController baseObject)
	{

		SetObjectProperties(baseObject.objectProperties);

		UpdateSyncData();
		Instance = this;
    }
    #endregion


}
