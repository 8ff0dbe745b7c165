// Stand-in for Microsoft.WindowsCE.Forms.InputPanel of the .NET Compact Framework: the device's soft
// keyboard (SIP). No soft keyboard opens on this host, so the panel stays closed and EnabledChanged
// is never raised.
using System;
using System.ComponentModel;
using System.Drawing;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : Component
    {
        /// <summary>
        /// True while the keyboard is shown. There is none to show here, so it stays false
        /// whatever is set.
        /// </summary>
        public bool Enabled
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Raised on the device when the keyboard opens or closes; never raised here.
        /// </summary>
        public event EventHandler EnabledChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// The keyboard's screen area: empty, as there is none.
        /// </summary>
        public Rectangle Bounds
        {
            get { return Rectangle.Empty; }
        }
    }
}
