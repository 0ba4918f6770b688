// Stand-in for the phone's accelerometer (Microsoft.Devices.Sensors). A started accelerometer
// raises CurrentValueChanged with each new reading. DesktopInput hands it a reading every frame
// from the Left and Right arrow keys; a test hands one with SetReading.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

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
        static List<Accelerometer> s_started = new List<Accelerometer>();

        public TimeSpan TimeBetweenUpdates { get; set; }

        public event EventHandler<SensorReadingEventArgs<AccelerometerReading>> CurrentValueChanged;

        public void Start()
        {
            if (!s_started.Contains(this))
            {
                s_started.Add(this);
            }
        }

        public void Stop()
        {
            s_started.Remove(this);
        }

        /// <summary>
        /// Hands the new reading to every started accelerometer.
        /// </summary>
        public static void SetReading(Vector3 acceleration)
        {
            foreach (Accelerometer accelerometer in s_started.ToArray())
            {
                if (accelerometer.CurrentValueChanged != null)
                {
                    SensorReadingEventArgs<AccelerometerReading> args = new SensorReadingEventArgs<AccelerometerReading>();
                    args.SensorReading = new AccelerometerReading { Acceleration = acceleration };
                    accelerometer.CurrentValueChanged(accelerometer, args);
                }
            }
        }
    }
}
