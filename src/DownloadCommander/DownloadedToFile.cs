using System;
using System.IO;

using UnityEngine;

namespace DownloadCommander {

/// <summary>
/// Writes to the path plus the downloading extension, sized to the online size plus 8 bytes, with
/// the downloaded count kept as an Int64 in those last 8 bytes. For 1000 bytes online, data fills
/// bytes 0..999 and the count fills 1000..1007. A halt truncates the file to its data and renames
/// it to the partial extension. Completion truncates it to the online size and renames it to the
/// final path.
/// </summary>
public class DownloadedToFile : IDownloaded {
    #region Types

    #endregion

    #region Fields

    private Downloader.Configuration _config;
    private string _filepath;
    private long _onlineFileSize;
    private FileStream _localFileStream = null;
    private BinaryWriter _localBinaryWriter = null;
    private long _totalBytesDownloaded = 0;

    #endregion

    #region Public Methods

    public DownloadedToFile(Downloader.Configuration config, string filepath) {
        _config = config;
        _filepath = filepath;
    }

    public long totalBytesDownloaded {
        get {
            return _totalBytesDownloaded;
        }
    }

    private string partialFilepath {
        get {
            return _filepath + _config.partialFileExtension;
        }
    }

    private string downloadingFilepath {
        get {
            return _filepath + _config.downloadingFileExtension;
        }
    }

    public DownloadError Init(long onlineFileSize) {
        // Determine if file already exists, partially exists or doesn't exist
        _onlineFileSize = onlineFileSize;
        _totalBytesDownloaded = 0;
        _localFileStream = null;
        _localBinaryWriter = null;

        // Checked in order: final file, partial file, downloading file. A final file smaller than
        // the online file is resumed as a partial file, and a larger one is deleted.
        if (File.Exists(_filepath)) {
            // File exists, compare its size with the online file
            long fileSize = GetFileSize(_filepath);
            if (fileSize == _onlineFileSize) {
                if (_config.debug)
                    Debug.Log("File has already been downloaded");
                _totalBytesDownloaded = fileSize;
                return DownloadError.None;
            } else if (fileSize < _onlineFileSize) {
                Debug.LogWarning("Found old-style partial file");
				return InitFromPartialFile(_filepath);
            } else {
                Debug.LogWarning("Local file is larger than online file, removing");
                File.Delete(_filepath);
				return InitFreshFile();
            }
		} else if (File.Exists(partialFilepath)) {
            return InitFromPartialFile(partialFilepath);
        } else if (File.Exists(downloadingFilepath)) {
            return InitFromDownloadingFile();
        } else {
            // File does not exist
            return InitFreshFile();
        }
    }

    public void Clear() {
        _totalBytesDownloaded = 0;
        Cleanup();
        _localBinaryWriter = null;
        InitFreshFile();
    }

    private DownloadError InitFromPartialFile(string partialFilepath) {
        // Delete intermediate file
        if (File.Exists(downloadingFilepath)) {
            File.Delete(downloadingFilepath);
        }

        // Move partial file to downloading file
        File.Move(partialFilepath, downloadingFilepath);
        
        // Open downloading file
        _localFileStream = new FileStream(downloadingFilepath, FileMode.OpenOrCreate, FileAccess.Write);
        // A partial file holds only data bytes, so its length is the count that
        // ReserveSpaceAndAppendCount takes from Position.
        _localFileStream.Seek(0, SeekOrigin.End);
        
        return ReserveSpaceAndAppendCount();
    }

    private DownloadError InitFromDownloadingFile() {
        // Open downloading file
        _localFileStream = new FileStream(downloadingFilepath, FileMode.OpenOrCreate, FileAccess.ReadWrite);

        // Read count stored at end of file
        ReadCountFromFileEnd();

        return DownloadError.None;
    }

    private DownloadError InitFreshFile() {       
        // Open downloading file
        _localFileStream = new FileStream(downloadingFilepath, FileMode.Create, FileAccess.Write);

        // Reserve space to make sure there's enough space
		return ReserveSpaceAndAppendCount();
    }

    public void AppendBuffer(byte[] buffer, int numBytesRead) {
        // Seek to end of downloaded data
        _localFileStream.Position = _totalBytesDownloaded;

        // Append buffer to file
        _localFileStream.Write(buffer, 0, numBytesRead);
        _totalBytesDownloaded += numBytesRead;

        // Update count at end of download file
        WriteCountAtFileEnd();
    }

    public void OnHalt() {
        // Stop stream
        if (_localFileStream != null) {
            _localFileStream.Close();
            _localFileStream = null;
        } else {
            // Nothing was opened in this pass, so the count may not be this file's: a downloading
            // file left from before keeps its own count at its end.
            return;
        }

        if (!File.Exists(downloadingFilepath)) {
            return;
        }

        // Truncate downloading file to just its significant bytes
        FileStream stream = new FileStream(downloadingFilepath, FileMode.Open, FileAccess.Write);
        // Dropping the reserved space and the count leaves a partial file whose length equals the
        // bytes downloaded.
        stream.SetLength(_totalBytesDownloaded);
        stream.Close();

        // Move intermediate file to partial file
        File.Move(downloadingFilepath, partialFilepath);
    }
    public void OnComplete() {
        // Truncate file to actual filesize, dropping the count
        _localFileStream.SetLength(_onlineFileSize);
        _localFileStream.Close();
        _localFileStream = null;
        _localBinaryWriter = null;

        File.Move(downloadingFilepath, _filepath);
    }

    private static long GetFileSize(string filepath) {
        FileInfo fileInfo = new FileInfo(filepath);
        return fileInfo.Length;
    }

    private DownloadError ReserveSpaceAndAppendCount() {
        _totalBytesDownloaded = _localFileStream.Position;
        try {
            // Reserving the whole file up front reports a full disk before any data is written. On
            // a full disk the file is deleted and DiskFull is returned; other IO errors are logged
            // and rethrown.
            _localFileStream.SetLength(_onlineFileSize + sizeof(long));
        } catch (IOException e) {
            _localFileStream.Close();
			File.Delete(_localFileStream.Name);
            if (e.IsDiskFull()) {
                return DownloadError.DiskFull;
            } else {
                Debug.LogError("IO Exception: e.HResult=" + e.GetHResult().ToString("X"));
                throw;
            }
        }
        WriteCountAtFileEnd();

        return DownloadError.None;
    }

    private void WriteCountAtFileEnd() {
        if (_localBinaryWriter == null) {
            _localBinaryWriter = new BinaryWriter(_localFileStream);
    }
        _localBinaryWriter.BaseStream.Position = _onlineFileSize;
        _localBinaryWriter.Write(_totalBytesDownloaded);
    }

    private void ReadCountFromFileEnd() {
        BinaryReader localBinaryReader = new BinaryReader(_localFileStream);
        localBinaryReader.BaseStream.Seek(-System.Runtime.InteropServices.Marshal.SizeOf(_totalBytesDownloaded), SeekOrigin.End);
        _totalBytesDownloaded = localBinaryReader.ReadInt64();
    }

    /// <summary>
    /// Closes without truncating or renaming, so the downloading file keeps its trailing count for
    /// a later resume.
    /// </summary>
    public void Cleanup()
    {
        if (_localFileStream != null)
        {
            _localFileStream.Close();
            _localFileStream = null;
    }
    }

    public string GetLocalPath() {
        return _filepath;
    }

    public byte[] GetData() {
        return File.ReadAllBytes(_filepath);
    }

    #endregion
}

} // namespace DownloadCommander
