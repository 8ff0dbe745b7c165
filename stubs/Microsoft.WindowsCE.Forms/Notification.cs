// Stand-in for Microsoft.WindowsCE.Forms.Notification and BalloonChangedEventArgs of the .NET
// Compact Framework (the device's notification balloon). Only what FormReestr's
// surveyNotif_BalloonChanged handler names: nothing creates a notification here.
using System;
using System.ComponentModel;

namespace Microsoft.WindowsCE.Forms
{
    public class Notification : Component
    {
    }

    public class BalloonChangedEventArgs : EventArgs
    {
        private bool _visible;

        public BalloonChangedEventArgs(bool visible)
        {
            _visible = visible;
        }

        public bool Visible
        {
            get { return _visible; }
        }
    }
}
