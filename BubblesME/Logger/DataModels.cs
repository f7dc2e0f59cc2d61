using System.Collections.Generic;
using UnityEngine;

namespace Logger
{
    /// <summary>
    /// Class that holds device information
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// Every value is held as a string, including numeric ones such as ScreenWidth and
        /// ProcessorCount.
        /// </summary>
        public string DeviceModel { get; set; }
        public string ScreenWidth { get; set; }
        public string ScreenHeight { get; set; }
        public string MemorySize { get; set; }
        public string GraphicMemorySize { get; set; }
        public string ProcessorCount { get; set; }
        public string Orientation { get; set; }
        public string GraphicsShaderLevel { get; set; }
        public string CompressionFormat { get; set; }
    }

    /// <summary>
    /// Class that holds log information
    /// </summary>
    public class LogEvent
    {
        public string BuildTag { get; set; }
        public string TimeSinceStart { get; set; }
        public string TimeStamp { get; set; }
        public string EventType { get; set; }
        public string EventDetails { get; set; }
        public string EventStackTrace { get; set; }
    }

    /// <summary>
    /// Class that holds device and log information
    /// </summary>
    public class LogBody
    {
        /// <summary>
        /// One log entry pairs a device snapshot with a single event.
        /// </summary>
        public DeviceInfo DeviceInfo { get; set; }
        public LogEvent Event { get; set; }
    }

    /// <summary>
    /// Class that holds a list of log information
    /// </summary>
    public class LogReport
    {
        /// <summary>
        /// Null until assigned. A report batches several LogBody entries.
        /// </summary>
        public List<LogBody> Logs { get; set; }
    }
}
