// Stand-in for the Jalterex file-dialog state manager: tells listeners when a file dialog opens and closes.
using System;

namespace Jalterex.WPF.Base.Extras
{
    public enum DialogState
    {
        Open,
        Closed
    }

    public static class OpenFileDialogManager
    {
        public static event Action<DialogState> OnStateChanged;

        /// <summary>Called by whoever shows a file dialog: Open before showing it, Closed after.</summary>
        public static void SetState(DialogState state) => OnStateChanged?.Invoke(state);
    }
}
