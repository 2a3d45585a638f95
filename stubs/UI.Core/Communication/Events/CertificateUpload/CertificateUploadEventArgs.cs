// Stand-in for UI.Core's progress messages of certificate files written to the device.
using System;

namespace UI.Core.Communication.Events.CertificateUpload
{
    /// <summary>The upload reached file CurrentFile (1-based) of TotalFiles.</summary>
    public class CertificateUploadingFileEventArgs : EventArgs
    {
        public CertificateUploadingFileEventArgs(int currentFile, int totalFiles)
        {
            CurrentFile = currentFile;
            TotalFiles = totalFiles;
        }

        public int CurrentFile { get; }

        public int TotalFiles { get; }
    }

    /// <summary>The file being written reached chunk CurrentChunk (1-based) of TotalChunks.</summary>
    public class CertificateUploadingChunkEventArgs : EventArgs
    {
        public CertificateUploadingChunkEventArgs(int currentChunk, int totalChunks)
        {
            CurrentChunk = currentChunk;
            TotalChunks = totalChunks;
        }

        public int CurrentChunk { get; }

        public int TotalChunks { get; }
    }
}
