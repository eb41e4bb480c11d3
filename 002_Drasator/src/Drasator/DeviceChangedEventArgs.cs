/*
 * Event data carrying a device name through a plain get/set property; the name stays null until
 * assigned.
 */
using System;

namespace Drasator
{
    public class DeviceChangedEventArgs : EventArgs
    {
        private string deviceName;

        public string DeviceName
        {
            get
            {
                return this.deviceName;
            }
            set
            {
                this.deviceName = value;
            }
        }
    }
}
