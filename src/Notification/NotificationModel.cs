/*
 * Holds the state behind one notification surface: its visibility and kind, several message texts,
 * user-response callbacks, an optional async command, map pins, and progress counters for dump
 * capture and certificate uploading. Every property setter passes its backing field to the Model
 * base class's SetProperty. Callers fill in only the properties a given notification needs and
 * call Reset between uses, which blanks most of that state but not all of it.
 */
using System;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Map;
using Jalterex.WPF.Base;
using UI.Core.Helpers.Enums;

namespace NORBETRA.Configurator.Notification
{
    /// <summary>
    /// Derives from Model, which supplies SetProperty. Whatever happens beyond storing the value
    /// comes from that base class.
    /// </summary>
    public class NotificationModel : Model
    {
        private bool _visible;
        private NotificationType _notificationType;
        private string _successMessage;
        private string _errorMessage;
        private string _infoMessage;
        private string _customMessage;
        private string _details;
        private string _yesNoMessage;
        private string _keyword;
        private string _pin;
        private string _header;
        private string _processingMessage;
        /// <summary>
        /// Only the positive callback takes a string argument. The negative and cancel callbacks
        /// take none, so only the positive path can hand a value back to whoever set it.
        /// </summary>
        private Action<string> _positiveCallback;
        private Action _negativeCallback;
        private Action _cancelCallback;
        private ObservableCollection<MapPushpin> _mapItems;
        private AsyncCommand _command;
        /// <summary>
        /// Dump capture progress is tracked at two levels, files and chunks. Each level has a
        /// current index, a total and a percentage, all held as int. The model stores whatever it
        /// is given and does not derive the percentage from current and total.
        /// </summary>
        private int _dumpCaptureFileCurrent;
        private int _dumpCaptureFileTotal;
        private int _dumpCaptureFilePercentage;
        private int _dumpCaptureChunkCurrent;
        private int _dumpCaptureChunkTotal;
        private int _dumpCaptureChunkPercentage;
        /// <summary>
        /// Certificate uploading uses the same file-and-chunk layout as dump capture, with its own
        /// independent counters.
        /// </summary>
        private int _certificateUploadingCurrentFile;
        private int _certificateUploadingTotalFiles;
        private int _certificateUploadingCurrentFilePercentage;
        private int _certificateUploadingCurrentChunk;
        private int _certificateUploadingTotalChunks;
        private int _certificateUploadingCurrentChunkPercentage;
        private string _currentlyDeletingFilePath;
        private string _iccIdActivationCode;

        public NotificationModel()
        {
            // MapItems is created here so it is non-null after construction. Reset depends on this
            // because it clears the collection in place instead of replacing it.
            MapItems = new ObservableCollection<MapPushpin>();
        }

        public bool Visible
        {
            get => _visible;

            set => SetProperty(ref _visible, value);
        }

        public NotificationType NotificationType
        {
            get => _notificationType;

            set => SetProperty(ref _notificationType, value);
        }

        public string SuccessMessage
        {
            get => _successMessage;

            set => SetProperty(ref _successMessage, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;

            set => SetProperty(ref _errorMessage, value);
        }

        public string InfoMessage
        {
            get => _infoMessage;

            set => SetProperty(ref _infoMessage, value);
        }

        public string CustomMessage
        {
            get => _customMessage;

            set => SetProperty(ref _customMessage, value);
        }

        public string Details
        {
            get => _details;

            set => SetProperty(ref _details, value);
        }

        public string YesNoMessage
        {
            get => _yesNoMessage;

            set => SetProperty(ref _yesNoMessage, value);
        }

        public string Keyword
        {
            get => _keyword;

            set => SetProperty(ref _keyword, value);
        }

        public string Pin
        {
            get => _pin;

            set => SetProperty(ref _pin, value);
        }

        public string Header
        {
            get => _header;

            set => SetProperty(ref _header, value);
        }

        public string ProcessingMessage
        {
            get => _processingMessage;

            set => SetProperty(ref _processingMessage, value);
        }

        public Action<string> PositiveCallback
        {
            get => _positiveCallback;

            set => SetProperty(ref _positiveCallback, value);
        }

        public Action NegativeCallback
        {
            get => _negativeCallback;

            set => SetProperty(ref _negativeCallback, value);
        }

        public Action CancelCallback
        {
            get => _cancelCallback;

            set => SetProperty(ref _cancelCallback, value);
        }

        /// <summary>
        /// Assigning here replaces the whole instance. Reset later calls Clear on whatever instance
        /// is held, so assigning null would make Reset throw a NullReferenceException.
        /// </summary>
        public ObservableCollection<MapPushpin> MapItems
        {
            get => _mapItems;

            set => SetProperty(ref _mapItems, value);
        }
        
        public AsyncCommand Command
        {
            get => _command;

            set => SetProperty(ref _command, value);
        }
        
        public int DumpCaptureFileCurrent
        {
            get => _dumpCaptureFileCurrent;

            set => SetProperty(ref _dumpCaptureFileCurrent, value);
        }
        
        public int DumpCaptureFileTotal
        {
            get => _dumpCaptureFileTotal;

            set => SetProperty(ref _dumpCaptureFileTotal, value);
        }      
        
        public int DumpCaptureFilePercentage
        {
            get => _dumpCaptureFilePercentage;

            set => SetProperty(ref _dumpCaptureFilePercentage, value);
        }  
        
        public int DumpCaptureChunkCurrent
        {
            get => _dumpCaptureChunkCurrent;

            set => SetProperty(ref _dumpCaptureChunkCurrent, value);
        }
        
        public int DumpCaptureChunkTotal
        {
            get => _dumpCaptureChunkTotal;

            set => SetProperty(ref _dumpCaptureChunkTotal, value);
        }    
        
        public int DumpCaptureChunkPercentage
        {
            get => _dumpCaptureChunkPercentage;

            set => SetProperty(ref _dumpCaptureChunkPercentage, value);
        }
        
        public int CertificateUploadingCurrentFile
        {
            get => _certificateUploadingCurrentFile;

            set => SetProperty(ref _certificateUploadingCurrentFile, value);
        }
        
        public int CertificateUploadingTotalFiles
        {
            get => _certificateUploadingTotalFiles;

            set => SetProperty(ref _certificateUploadingTotalFiles, value);
        }      
        
        public int CertificateUploadingCurrentFilePercentage
        {
            get => _certificateUploadingCurrentFilePercentage;

            set => SetProperty(ref _certificateUploadingCurrentFilePercentage, value);
        }  
        
        public int CertificateUploadingCurrentChunk
        {
            get => _certificateUploadingCurrentChunk;

            set => SetProperty(ref _certificateUploadingCurrentChunk, value);
        }
        
        public int CertificateUploadingTotalChunks
        {
            get => _certificateUploadingTotalChunks;

            set => SetProperty(ref _certificateUploadingTotalChunks, value);
        }    
        
        public int CertificateUploadingCurrentChunkPercentage
        {
            get => _certificateUploadingCurrentChunkPercentage;

            set => SetProperty(ref _certificateUploadingCurrentChunkPercentage, value);
        }

        public string CurrentlyDeletingFilePath
        {
            get => _currentlyDeletingFilePath;

            set => SetProperty(ref _currentlyDeletingFilePath, value);
        }

        public string IccIdActivationCode
        {
            get => _iccIdActivationCode; 

            set => SetProperty(ref _iccIdActivationCode, value);
        }
        
        /// <summary>
        /// Strings are set to string.Empty rather than null, callbacks and Command to null, and
        /// every counter to 0. CustomMessage, Pin, ProcessingMessage, CurrentlyDeletingFilePath,
        /// Visible and NotificationType are left untouched. A value set for one notification in
        /// those properties stays until a caller overwrites it.
        /// </summary>
        public void Reset()
        {
            SuccessMessage = string.Empty;
            ErrorMessage = string.Empty;
            InfoMessage = string.Empty;

            // Nulling the callbacks drops references to whatever the delegates capture. It also
            // stops a later notification from invoking handlers registered for an earlier one.
            PositiveCallback = null;
            NegativeCallback = null;
            CancelCallback = null;

            Keyword = string.Empty;
            YesNoMessage = string.Empty;
            Header = string.Empty;

            IccIdActivationCode = string.Empty;

            Details = string.Empty;

            Command = null;
            
            // Current and total counters both go back to 0, so progress from a finished capture
            // does not carry into the next one.
            DumpCaptureChunkCurrent = 0;
            DumpCaptureChunkTotal = 0;
            DumpCaptureFileCurrent = 0;
            DumpCaptureFileTotal = 0;
            
            DumpCaptureChunkPercentage = 0;
            DumpCaptureFilePercentage = 0;
            
            CertificateUploadingCurrentChunk = 0;
            CertificateUploadingTotalChunks = 0;
            CertificateUploadingCurrentFile = 0;
            CertificateUploadingTotalFiles = 0;
            CertificateUploadingCurrentChunkPercentage = 0;
            CertificateUploadingCurrentFilePercentage = 0;

            // Clear empties the existing collection in place, so anything holding a reference to
            // MapItems sees the pins removed through the collection's change notification.
            MapItems.Clear();
        }
    }
}
