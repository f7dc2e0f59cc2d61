using Newtonsoft.Json;
using DraraVel.Eventing;
using UnityEngine;

/// <summary>
/// This is class is resposible for gathering system information for the specfic platform it is currently running on.
/// </summary>
public class DeviceInfoManager : MonoBehaviour 
{
    public static DeviceInfoManager Instance;

    // device info object
    private DeviceInfoModel DeviceInfo;

    public void Awake()
    {
        Instance = this;
    }
    private void Start()
    {
        // Gather System Info
        GetSystemInformation();
    }

    //Basic information as a string
    private void GetSystemInformation()
    {
        // Create Info Object
        if (DeviceInfo == null)
        {
            // Create Object
            DeviceInfo = new DeviceInfoModel
            {
                DeviceModel = SystemInfo.deviceModel,
                MemorySize = SystemInfo.systemMemorySize,
                GraphicMemorySize = SystemInfo.graphicsMemorySize,
                ProcessorCount = SystemInfo.processorCount
            };
        }
    }

    /// <summary>
    /// Returns null until Start has run.
    /// </summary>
    public DeviceInfoModel GetDeviceInfo()
    {
        return DeviceInfo;
    }
}
