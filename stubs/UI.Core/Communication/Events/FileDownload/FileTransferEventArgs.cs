// Stand-in for UI.Core's progress messages of files read from or deleted on the device.
using System;

namespace UI.Core.Communication.Events.FileDownload
{
    /// <summary>A file transfer reached file CurrentFile (1-based) of TotalFiles.</summary>
    public class DownloadFileEventArgs : EventArgs
    {
        public DownloadFileEventArgs(int currentFile, int totalFiles)
        {
            CurrentFile = currentFile;
            TotalFiles = totalFiles;
        }

        public int CurrentFile { get; }

        public int TotalFiles { get; }
    }

    /// <summary>The file being read reached chunk CurrentChunk (1-based) of TotalChunks.</summary>
    public class CaptureChunkEventArgs : EventArgs
    {
        public CaptureChunkEventArgs(int currentChunk, int totalChunks)
        {
            CurrentChunk = currentChunk;
            TotalChunks = totalChunks;
        }

        public int CurrentChunk { get; }

        public int TotalChunks { get; }
    }

    /// <summary>The device is deleting CurrentFilePath.</summary>
    public class DeleteFileEventArgs : EventArgs
    {
        public DeleteFileEventArgs(string currentFilePath)
        {
            CurrentFilePath = currentFilePath;
        }

        public string CurrentFilePath { get; }
    }
}
