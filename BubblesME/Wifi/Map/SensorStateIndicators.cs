namespace Wifi.Map
{
    /// <summary>
    /// A sensor's state, kept as a number in the node's "SensorStates" property.
    /// </summary>
    public enum SensorStateIndicators
    {
        NotSelected,
        Selected,
        Enabled
    }
}
