using System;
using System.IO;
using System.Threading.Tasks;

namespace Remoting
{
  public static class TransportHelper
  {
    /// <summary>
    /// Reads exactly count bytes into buffer. Returns count, or -1 when the stream ends or fails first
    /// (the peer went away).
    /// </summary>
    public static async Task<int> ReadBytesAsync(Stream stream, byte[] buffer, int count)
    {
      var offset = 0;

      try
      {
        while (offset < count)
        {
          var read = await stream.ReadAsync(buffer, offset, count - offset).ConfigureAwait(false);

          if (read == 0)
            return -1;

          offset += read;
        }
      }
      catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
      {
        return -1;
      }

      return count;
    }
  }
}
