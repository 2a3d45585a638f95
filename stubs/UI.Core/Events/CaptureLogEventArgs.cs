// Stand-in for UI.Core's capture countdown message (seconds left of a log or accelerometer capture).
using System;

namespace UI.Core.Events
{
    public class CaptureLogEventArgs : EventArgs
    {
        public CaptureLogEventArgs(int timeLeft)
        {
            TimeLeft = timeLeft;
        }

        public int TimeLeft { get; }
    }
}
