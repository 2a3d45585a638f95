/*
 * Carries the help object of the tooltip that was showing when F1 was pressed.
 */
using System;
using UI.Core.Localization;

namespace NORBETRA.Configurator.Tooltip.CustomControl
{
    public class ToolTipEventArgs : EventArgs
    {
        public HelpObject HelpObject { get; private set; }
        public ToolTipEventArgs(HelpObject helpObject)
        {
            HelpObject = helpObject;
        }
    }
}
