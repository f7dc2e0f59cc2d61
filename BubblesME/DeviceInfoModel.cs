/// <summary>
/// Holds a device's model name, memory, graphics memory and processor count.
/// </summary>
public class DeviceInfoModel
{
    public string DeviceModel { get; set; }
    public int MemorySize { get; set; }
    public int GraphicMemorySize { get; set; }
    public int ProcessorCount { get; set; }
}
