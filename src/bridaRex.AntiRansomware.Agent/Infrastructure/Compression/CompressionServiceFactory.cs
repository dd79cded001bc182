/*
 * Maps a CompressionEngine value to a new Zip, GZip or Brotli service on each call. Any other
 * value throws NotImplementedException.
 */
using bridaRex.AntiRansomware.Agent.Enums;

namespace bridaRex.AntiRansomware.Agent.Infrastructure.Compression
{
    public class CompressionServiceFactory
    {
        public ICompressionService GetCompressionService(CompressionEngine compressionEngine)
        {
            // A fresh service is created per call, so callers never share one stopwatch.
            return compressionEngine switch
            {
                CompressionEngine.Zip => new ZipCompressionService(),
                CompressionEngine.GZip => new GZipCompressionService(),
                CompressionEngine.Brotli => new BrotliCompressionService(),
                _ => throw new NotImplementedException(),
            };
        }
    }
}
