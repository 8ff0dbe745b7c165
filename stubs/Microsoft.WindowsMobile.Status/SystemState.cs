// Stand-in for Microsoft.WindowsMobile.Status (SystemState, SystemProperty, ChangeEventHandler,
// ChangeEventArgs) of Windows Mobile: notifications of changes in the device's state. This host has
// no cellular radio, so the watched property never changes and Changed is never raised.
using System;

namespace Microsoft.WindowsMobile.Status
{
    public enum SystemProperty
    {
        PhoneCellularNetwork
    }

    public delegate void ChangeEventHandler(object sender, ChangeEventArgs args);

    public class ChangeEventArgs : EventArgs
    {
    }

    public class SystemState
    {
        public SystemState(SystemProperty property)
        {
        }

        /// <summary>
        /// Raised on the device when the watched property changes; never raised here.
        /// </summary>
        public event ChangeEventHandler Changed
        {
            add { }
            remove { }
        }
    }
}
