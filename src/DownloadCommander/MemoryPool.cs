/*
 * Keeps a queue of byte buffers of the configured size, filled at construction with the configured
 * initial count, for reuse. allocate takes a buffer from the queue and deallocate puts it back;
 * both lock the queue.
 */
using System.Collections.Generic;

namespace DownloadCommander
{
  public class MemoryPool
  {
    private Downloader.Configuration _config;
    private Queue<byte[]> _freeBuffers;

    public MemoryPool(Downloader.Configuration config)
    {
      _config = config;
      _freeBuffers = new Queue<byte[]>();

      for (int i = 0; i < _config.initialPoolSize; i++)
      {
        allocateNewBuffer();
      }
    }

    private void allocateNewBuffer()
    {
      _freeBuffers.Enqueue(new byte[_config.bufferSize]);
    }

    // Called from every download's job thread at once.
    public byte[] allocate()
    {
      lock (_freeBuffers)
      {
        if (_freeBuffers.Count == 0)
        {
          // An empty queue grows by one new buffer instead of waiting for a return.
          allocateNewBuffer();
        }

        return _freeBuffers.Dequeue();
      }
    }

    public void deallocate(byte[] buffer)
    {
      lock (_freeBuffers)
      {
        _freeBuffers.Enqueue(buffer);
      }
    }
  }
}
