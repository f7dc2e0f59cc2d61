/*
 * Defines the JSON shape of the sensor data. SensorList holds SensorModels entries, each tagged
 * with a SensorType. Each entry holds its list of SensorModel objects and CurrentSensor, the index
 * that BaseSensorController treats as active.
 */
using System;
using System.Collections.Generic;

namespace Sensors
{
    public class SensorModel
    {
        public string Name           { get; set; }
        public int    ToleranceValue { get; set; }
        public int    CurrentValue   { get; set; }
        public string Units          { get; set; }
        public bool   TolerancePositive { get; set; }
        public int    ToleranceUpper    { get; set; }
        public int    ToleranceLower    { get; set; }
        public bool   NoTolerance       { get; set; }
        public bool   Boolean        { get; set; }
    }

    public class SensorModels
    {
        public string           Name        { get; set; }
        public SensorType       SensorType  { get; set; }
        public int              CurrentSensor { get; set; }
        public List<SensorModel> SensorTypes    { get; set; }
    }

    public class SensorList
    {
        public List<SensorModels> SensorModels{ get; set; }
    }
}
