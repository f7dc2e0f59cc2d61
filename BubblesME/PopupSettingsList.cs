/*
 * Popup listing boolean settings with one AssetSetting row each; Awake publishes the instance
 * through Instance, and Start announces that the popup is ready.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupSettingsList : MyMonoBehaviour
{
    public static PopupSettingsList Instance;
    public Transform SettingPrefabParent;
    public GameObject SettingPrefab;
    
    List<SettingBool> SettingList;

    public override void Awake(){
        base.Awake();
        Instance = this;
    }

    void Start()
    {
        aja.SendMessage("UI_SETTING_LIST_POPUP_READY");
    }

    public void Init(){}

    public void AddSetting()
    {
        // PassThruData must be "name,bool": "Sound,true" gives Name "Sound" and Enabled true,
        // while a missing comma or a value other than true or false throws.
        string[] Values = CallbackObject.PassThruData.Split(',');
        SettingBool Setting = new SettingBool();
        Setting.Name = Values[0];
        Setting.Enabled = bool.Parse(Values[1]);
        
        CreateSetting(Setting);
    }

    public void CreateSetting(SettingBool setting)
    {
        // The list is created on first use.
        if(SettingList == null)
        {
            SettingList = new List<SettingBool>();
        }
        SettingList.Add(setting);

        GameObject SettingObject = GameObject.Instantiate(SettingPrefab,SettingPrefabParent);
        AssetSetting AssetSetting = SettingObject.GetComponent<AssetSetting>();
        AssetSetting.Init(setting);
    }

    public void OnLickClose()
    {
        PopupHide();
    }

     public void PopupHide()
    {
        aja.SendMessage("HidePopup");
    }
}
