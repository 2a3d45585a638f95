using Jalterex.WPF.Base.Extras;
using Microsoft.Win32;

namespace NORBETRA.Configurator.Utils
{
    /// <summary>
    /// Open-file dialog that tells OpenFileDialogManager while it is shown, so the main window
    /// stays disabled meanwhile.
    /// </summary>
    public class OpenFileDialogAdapter
    {
        private readonly OpenFileDialog _dialog;

        private OpenFileDialogAdapter(OpenFileDialog dialog)
        {
            _dialog = dialog;
        }

        public string FileName => _dialog.FileName;

        public static OpenFileDialogAdapter Create(string initialDirectory, string filter)
        {
            return new OpenFileDialogAdapter(new OpenFileDialog { InitialDirectory = initialDirectory, Filter = filter });
        }

        public bool? ShowDialog()
        {
            OpenFileDialogManager.SetState(DialogState.Open);
            try
            {
                return _dialog.ShowDialog();
            }
            finally
            {
                OpenFileDialogManager.SetState(DialogState.Closed);
            }
        }
    }
}
