namespace Sensors
{
    /// <summary>
    /// Type of a sensor model set; also the index of its icon.
    /// </summary>
    public enum SensorType
    {
        Bathroom
    }
}
