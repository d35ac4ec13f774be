// Stand-in for the phone's device services (Microsoft.Devices, .Sensors, Microsoft.Phone.Net.NetworkInformation).
// The network answer is this machine's own; a test plays the device: what it is, and its accelerometer's readings.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Microsoft.Devices
{
    public enum DeviceType
    {
        Device,
        Emulator
    }

    public static class Environment
    {
        public static DeviceType DeviceType { get; set; }
    }
}

namespace Microsoft.Devices.Sensors
{
    public class AccelerometerReading
    {
        public Vector3 Acceleration { get; set; }
    }

    public class SensorReadingEventArgs<T> : EventArgs
    {
        public T SensorReading { get; set; }
    }

    public class Accelerometer
    {
        private static List<Accelerometer> ms_started = new List<Accelerometer>();

        public static bool IsSupported
        {
            // Always true here, while the phone's Accelerometer.IsSupported says whether the
            // device has one.
            get { return true; }
        }

        public event EventHandler<SensorReadingEventArgs<AccelerometerReading>> CurrentValueChanged;

        /// <summary>
        /// Start only enlists this accelerometer for ReportReading; on the phone, Start opens the
        /// sensor, which then raises CurrentValueChanged by itself.
        /// </summary>
        public void Start()
        {
            lock (ms_started)
            {
                ms_started.Add(this);
            }
        }

        // the sensor reports a reading to every started accelerometer
        public static void ReportReading(Vector3 _acceleration)
        {
            List<Accelerometer> started;
            lock (ms_started)
            {
                started = new List<Accelerometer>(ms_started);
            }
            foreach (Accelerometer accelerometer in started)
            {
                if (accelerometer.CurrentValueChanged != null)
                {
                    accelerometer.CurrentValueChanged(accelerometer, new SensorReadingEventArgs<AccelerometerReading> { SensorReading = new AccelerometerReading { Acceleration = _acceleration } });
                }
            }
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class DeviceNetworkInformation
    {
        public static bool IsNetworkAvailable
        {
            get { return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable(); }
        }
    }
}
