using System;
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine;

namespace DownloadCommander
{
  /// <summary>
  /// Runs one download on its own thread. State goes Idle, then Downloading, then Complete or (via
  /// Stopping) back to Idle. Each pass of the loop is one connection, and a resumed pass continues
  /// from the stored byte count.
  /// </summary>
  public class DownloadJob
  {
    public enum State
    {
      Idle,
      Downloading,
      Stopping,
      Complete,
    }
    private enum SourceType
    {
      Web,
      File
    }

    private Downloader.Configuration _config;
    private IHandler _handler;
    private MemoryPool _memoryPool;
    private string _url;
    private IDownloaded _downloaded;

    private State _state;
    private Thread _thread;
    private HttpWebRequest _request;
    private HttpWebResponse _response;
    private Stream _responseStream;
    private long _onlineFileSize;

    public interface IHandler
    {
      void OnUpdate(long totalBytesDownloaded, long onlineFileSize, float progress);
      void OnComplete();
      void OnFailed(DownloadError error);
      void OnFailedHttp(HttpWebResponse httpWebResponse);
      void OnStopped();
    }

    public DownloadJob(Downloader.Configuration config, IHandler handler, MemoryPool memoryPool, string url, IDownloaded downloaded)
    {
      _config = config;
      _handler = handler;
      _memoryPool = memoryPool;
      _url = url;
      _downloaded = downloaded;
    }

    public void Start()
    {
      if (_state != State.Idle)
      {
        throw new InvalidOperationException("Cannot start download, already downloading");
      }

      _state = State.Downloading;
      _thread = new Thread(downloadCo);
      _thread.Start();
    }
    
    public void Stop()
    {
      if (_state != State.Downloading)
      {
        throw new InvalidOperationException("Cannot stop download, not downloading");
      }

      _state = State.Stopping;

      // The job thread is freed by aborting the request or closing the stream, so its blocked call
      // throws on that thread (Thread.Abort is not supported on .NET).
      // With no response stream yet, the thread can only be blocked in GetResponse, and aborting
      // the request interrupts that call. Before the first request and in the wait between passes
      // there is no request.
      // The job thread clears both fields after each pass, so they are read once.
      HttpWebRequest request = _request;
      Stream responseStream = _responseStream;
      if (responseStream == null)
      {
        if (request != null)
          request.Abort();
      }
      else
      {
        responseStream.Close();
      }
      
      // Blocks the caller until the job thread has released its resources and reported OnStopped.
      _thread.Join();

      // Don't set state to Idle or call handler, otherwise this is done on the
      // main thread rather than the job thread, causing issues.
      // The job will detect Stopping and complete itself.
    }

    private void downloadCo()
    {
      while (_state == State.Downloading)
      {
        _request = null;
        _response = null;
        _responseStream = null;

        long numBytesDownloadedThisSession = 0;
        float retryDuration = 0;

        try
        {
          Connect();
          // Connect can end the job itself without throwing (failure or already complete), so the
          // state is checked before reading.
          if (_state != State.Downloading)
            break;

          DownloadData(ref numBytesDownloadedThisSession);
          if (_state != State.Downloading)
            break;

          // Only an exact byte match counts as complete. A short stream reconnects and resumes
          // from the stored count.
          if (_downloaded.totalBytesDownloaded == _onlineFileSize)
          {
            _downloaded.OnComplete();
            _state = State.Complete;
            if (_handler != null)
              _handler.OnComplete();
          }
          else
          {
            if (_config.debug)
            {
              Debug.Log("Unexpected end of data stream, retrying connection");
            }
            retryDuration = _config.delayAfterEndOfData;
          }
        }
        catch (ThreadAbortException ex)
        {
          _downloaded.OnHalt();

          if (_state == State.Stopping)
          {
            _state = State.Idle;
            if (_handler != null)
              _handler.OnStopped();
          }
          else
          {
            Debug.LogError("Thread aborted unexpectedly: error=" + ex);
            _state = State.Idle;
            if (_handler != null)
              _handler.OnFailed(DownloadError.Unknown);
          }
        }
        catch (WebException ex)
        {
          _downloaded.OnHalt();

          if (_state == State.Stopping)
          {
            // RequestCanceled is the expected result of Stop aborting the request, so only other
            // statuses are logged.
            if (ex.Status != WebExceptionStatus.RequestCanceled)
            {
              Debug.LogWarning("Download failed while being stopped: error=" + ex + "\n  url=" + _url);
            }
            _state = State.Idle;
            if (_handler != null)
              _handler.OnStopped();
          }
          else
          {
            Debug.LogError("Download failed: error=" + ex + "\n  url=" + _url);

            HttpWebResponse response = ex.Response as HttpWebResponse;
            // HTTP error statuses end the job, and the response goes to the handler. They are
            // never retried.
            if (ex.Status == WebExceptionStatus.ProtocolError && response != null)
            {
              _state = State.Idle;
              if (_handler != null)
                _handler.OnFailedHttp(response);
            }
            else
            {
              onDownloadError(numBytesDownloadedThisSession, ref retryDuration);
            }
          }
        }
        catch (Exception ex)
        {
          Debug.LogError("Download failed: error=" + ex + "\n  url=" + _url);
          // A stop closes the stream under the blocked read; it is reported after the loop.
          if (_state != State.Stopping)
            onDownloadError(numBytesDownloadedThisSession, ref retryDuration);
        }
        finally
        {
          // Runs on every pass, so the next pass always opens a fresh request and stream.
          _downloaded.Cleanup();

          if (_request != null)
          {
            _request.Abort();
            _request = null;
          }
          if (_responseStream != null)
          {
            _responseStream.Close();
            _responseStream.Dispose();
            _responseStream = null;
          }
          if (_response != null)
          {
            _response.Close();
            _response = null;
          }
        }

        if (_state == State.Downloading)
        {
          Sleep(retryDuration);
          if (_config.debug)
          {
            Debug.Log("Retrying download...");
          }
        }
      }

      // A stop ends the loop. The first two catch blocks already move Stopping to Idle; any other
      // stop (a pass that ended without an exception or in the last catch block, the wait between
      // passes, or before the first pass) is reported here, so OnStopped is reported once.
      if (_state == State.Stopping)
      {
        _state = State.Idle;
        if (_handler != null)
          _handler.OnStopped();
      }
    }

    /// <summary>
    /// A retry happens only if this pass received data. A connection that yields no bytes ends the
    /// job as NoNetwork.
    /// </summary>
    private void onDownloadError(long numBytesDownloadedThisSession, ref float retryDuration)
    {
      if (numBytesDownloadedThisSession > 0)
      {
        retryDuration = _config.delayAfterNetworkError;
      }
      else
      {
        _state = State.Idle;
        if (_handler != null)
          _handler.OnFailed(DownloadError.NoNetwork);
      }
    }

    /// <summary>
    /// The first web request carries no range and is used to learn the full size. ContentLength is
    /// -1 when the server omits it.
    /// </summary>
    private void Connect()
    {
      var sourceType = _url.StartsWith("file://") ? SourceType.File : SourceType.Web;

      switch (sourceType)
      {
        case SourceType.Web:
          InitWebRequest();
          _onlineFileSize = _response.ContentLength;

          _responseStream = null;

          if (_onlineFileSize < 0)
          {
            Debug.LogError("Could not determine online file size\n  url=" + _url);
            _state = State.Idle;
            if (_handler != null)
              _handler.OnFailed(DownloadError.NoNetwork);
            return;
          }
          break;
        case SourceType.File:
          _request = null;
          _response = null;

          string filename = _url.Substring("file://".Length);
          _responseStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
          _onlineFileSize = new FileInfo(filename).Length;
          break;
        default:
          throw new ArgumentOutOfRangeException("sourceType");
      }

      if (_config.debug)
      {
        Debug.Log("Online size: " + _onlineFileSize);
      }

      DownloadError downloadError = _downloaded.Init(_onlineFileSize);
      if(downloadError != DownloadError.None)
      {
        _state = State.Idle;
        if (_handler != null)
          _handler.OnFailed(downloadError);
        return;
      }

      // Reports progress before any data, so a resumed download shows its stored bytes at once.
      if (_handler != null)
        UpdateProgress();

      // If everything is already stored, the job completes without a second request.
      if (_downloaded.totalBytesDownloaded == _onlineFileSize)
      {
        _state = State.Complete;
        if (_handler != null)
          _handler.OnComplete();
        return;
      }

      if (sourceType == SourceType.Web)
      {
        ReinitWebRequestWithRange();

        if (_config.debug)
        {
          Debug.Log("Response headers: " + _response.Headers);
          Debug.Log("Response status: " + _response.StatusDescription);
        }

        _responseStream = _response.GetResponseStream();
      }
    }

    private void InitWebRequest(long rangeStart)
    {
      _request = (HttpWebRequest)WebRequest.Create(new Uri(_url));
      _request.Method = "GET";
      
      // A start of 0 sends no Range header and fetches the whole file.
      if (rangeStart > 0)
      {
        _request.AddRange(rangeStart);
      }

      _request.Timeout = (int)Math.Round(_config.connectTimeout * 1000);
      // Seconds to milliseconds, e.g. 2.5 becomes 2500. Set on the request: the response stream of
      // .NET's HttpWebRequest throws on ReadTimeout.
      _request.ReadWriteTimeout = (int)Math.Round(_config.dataReadTimeout * 1000);

      _response = (HttpWebResponse)_request.GetResponse();

      if (_config.debug)
      {
        Debug.Log("Request headers: " + _request.Headers);
      }
    }

    private void InitWebRequest()
    {
      InitWebRequest(0);
    }

    private void ReinitWebRequestWithRange()
    {
      // With nothing stored, the first unranged response is read as is.
      if (_downloaded.totalBytesDownloaded > 0)
      {
        _request.Abort();
        _request = null;
        _response.Close();
        _response = null;

        InitWebRequest(_downloaded.totalBytesDownloaded);

        // Handle case where offset request is not supported
        if (_response.StatusCode != HttpStatusCode.PartialContent)
        {
          Debug.LogWarning("Server does not accept range requests");
          // A non-206 reply starts at byte 0, so the stored part is dropped to avoid appending a
          // duplicate prefix.
          _downloaded.Clear();
        }
      }
    }

    // Counts into the caller's variable as it reads, so a pass that fails midway still shows what it
    // received.
    private void DownloadData(ref long numBytesDownloadedThisSession)
    {
      byte[] buffer = _memoryPool.allocate();
      try
      {
        int bytesRead = _responseStream.Read(buffer, 0, buffer.Length);
        // Read returning 0 marks the end of the stream. A stop also ends the loop without an
        // exception.
        while (bytesRead > 0 && _state == State.Downloading)
        {
          _downloaded.AppendBuffer(buffer, bytesRead);
          numBytesDownloadedThisSession += bytesRead;

          if (_handler != null)
            UpdateProgress();

          bytesRead = _responseStream.Read(buffer, 0, buffer.Length);
        }
      }
      catch (WebException ex)
      {
        // A read timeout outside a stop ends the job as NoData with no retry. All other errors go
        // to the retry logic in downloadCo.
        if (_state != State.Stopping && ex.Status == WebExceptionStatus.Timeout)
        {
          if (_config.debug)
          {
            Debug.LogError("Timed out reading from network\n  url=" + _url);
          }
          _state = State.Idle;
          if (_handler != null)
            _handler.OnFailed(DownloadError.NoData);
        }
        else
        {
          throw;
        }
      }
      finally
      {
        // The buffer goes back to the pool on every exit path.
        _memoryPool.deallocate(buffer);
      }
    }

    private void UpdateProgress()
    {
      // Fraction in 0..1, e.g. 512 of 2048 bytes gives 0.25.
      _handler.OnUpdate(_downloaded.totalBytesDownloaded, _onlineFileSize, (float)_downloaded.totalBytesDownloaded / _onlineFileSize);
    }

    private void Sleep(float secs)
    {
      Thread.Sleep((int)Math.Round(secs * 1000));
    }
  }
}
