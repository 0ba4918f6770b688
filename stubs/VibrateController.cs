// Stand-in for the phone's vibration motor (Microsoft.Devices.VibrateController). A desktop
// cannot vibrate, so Start writes one line to the console saying so.
using System;

namespace Microsoft.Devices
{
    public class VibrateController
    {
        static VibrateController s_default = new VibrateController();

        public static VibrateController Default
        {
            get { return s_default; }
        }

        public void Start(TimeSpan duration)
        {
            Console.WriteLine("Vibrate: this desktop cannot vibrate ({0} ms).", duration.TotalMilliseconds);
        }
    }
}
