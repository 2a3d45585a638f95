using Jalterex.WPF.Base.Extras;
using Microsoft.Win32;

namespace NORBETRA.Configurator.Utils
{
    /// <summary>
    /// The open-file dialog, telling the file-dialog state manager when it opens and closes (the
    /// main window disables itself meanwhile).
    /// </summary>
    public class OpenFileDialogAdapter
    {
        private readonly OpenFileDialog _dialog;

        private OpenFileDialogAdapter(OpenFileDialog dialog)
        {
            _dialog = dialog;
        }

        public static OpenFileDialogAdapter Create(string initialDirectory, string filter)
        {
            return new OpenFileDialogAdapter(new OpenFileDialog { InitialDirectory = initialDirectory, Filter = filter });
        }

        public string FileName => _dialog.FileName;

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
