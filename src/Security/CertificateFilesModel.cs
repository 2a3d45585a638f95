/*
 * Holds the state behind a certificate file screen: a directory string for saving downloaded
 * certificate files, the list of certificate entries found on the device, and the list of entries
 * to upload. Each entry carries an id, a simplified and an actual name, a path, a download type
 * and a checked flag. Every setter in both types goes through SetProperty of the Model base, so
 * views bound to these values are updated when they change. Both lists hold the same entry type.
 */
using System.Collections.ObjectModel;
using Jalterex.WPF.Base;
using UI.Core.Helpers.Enums.FileManagement;

namespace NORBETRA.Configurator.Security
{
    public class CertificateFilesModel : Model
    {
        private string _downloadedCertificateFilesSaveDir;

        private ObservableCollection<ExistingCertFileInDevice> _certificatesInDevice;

        private ObservableCollection<ExistingCertFileInDevice> _filesToUpload;

        /// <summary>
        /// Both collections start empty instead of null, so callers can add entries straight away
        /// without a null check; assigning either property swaps in a whole new collection
        /// instance.
        /// </summary>
        public CertificateFilesModel()
        {
            CertificatesInDevice = new ObservableCollection<ExistingCertFileInDevice>();
            FilesToUpload = new ObservableCollection<ExistingCertFileInDevice>();
        }

        public string DownloadedCertificateFilesSaveDir
        {
            get => _downloadedCertificateFilesSaveDir;
            set => SetProperty(ref _downloadedCertificateFilesSaveDir, value);
        }

        public ObservableCollection<ExistingCertFileInDevice> CertificatesInDevice
        {
            get => _certificatesInDevice;
            set => SetProperty(ref _certificatesInDevice, value);
        }

        public ObservableCollection<ExistingCertFileInDevice> FilesToUpload
        {
            get => _filesToUpload;
            set => SetProperty(ref _filesToUpload, value);
        }
    }

    public class ExistingCertFileInDevice : Model
    {
        private int _id;

        private string _simplifiedName;

        private string _actualName;
        public string _fullPath;

        private FileManagementRequestParameterDownloadValue _type;

        private bool _isChecked;

        public int Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string SimplifiedName
        {
            get => _simplifiedName;
            set => SetProperty(ref _simplifiedName, value);
        }

        public string ActualName
        {
            get => _actualName;
            set => SetProperty(ref _actualName, value);
        }

        /// <summary>
        /// Computed on each read and has no backing field; for example ActualName "a.pem" with
        /// SimplifiedName "CA" reads as "a.pem (CA)".
        /// </summary>
        public string DisplayName => $"{ActualName} ({SimplifiedName})";

        public string FullPath
        {
            get => _fullPath;
            set => SetProperty(ref _fullPath, value);
        }

        public FileManagementRequestParameterDownloadValue Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        /// <summary>
        /// Checked state for a single entry, typically flipped by a check box in a list; the
        /// constructor never sets it, so it starts false.
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }

        /// <summary>
        /// Each argument is assigned through its property, so change notification runs even during
        /// construction.
        /// </summary>
        public ExistingCertFileInDevice(int id, string simplifiedName, string actualName, string fullPath, FileManagementRequestParameterDownloadValue type)
        {
            Id = id;
            SimplifiedName = simplifiedName;
            ActualName = actualName;
            FullPath = fullPath;
            Type = type;
        }
    }
}
