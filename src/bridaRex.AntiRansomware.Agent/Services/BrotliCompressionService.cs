/*
 * Compresses and decompresses whole byte arrays in memory with Brotli, logging sizes in MB and the
 * elapsed seconds. Each call creates its own memory streams, so only the stopwatch is kept between
 * calls.
 */
using bridaRex.AntiRansomware.Agent.Services;
using System.Diagnostics;
using System.IO.Compression;

namespace bridaRex.AntiRansomware.Agent.Services
{
    /// <summary>
    /// Brotli is a  good option for maximum compression. Inflating is also fast with similar performance to deflate.
    /// </summary>
    public class BrotliCompressionService : ICompressionService
    {
        private readonly static Serilog.ILogger _logger = Serilog.Log.ForContext<BrotliCompressionService>();
        /// <summary>
        /// One stopwatch per instance, restarted by each call, so the elapsed time is that call's.
        /// </summary>
        private readonly Stopwatch _timer = new Stopwatch();

        public async Task<byte[]> Compress(byte[] contentBytes, string fileName, CompressionLevel compressionLevel)
        {
            // Bytes are divided by 1024 twice. For example, 2,097,152 bytes logs as 2 MB.
            _logger.Information("Size before compression " + ((float)contentBytes.Length / 1024 / 1024).ToString() + " MB");
            try
            {
                this._timer.Restart();
                using var outStream = new MemoryStream();
                byte[] compressedBytes;

                // The Brotli stream must be disposed before outStream is read, because disposing
                // writes the final compressed block. The timer therefore stops after disposal and
                // includes that flush.
                await using (var compressionStream = new BrotliStream(outStream, compressionLevel))
                    await compressionStream.WriteAsync(contentBytes);

                this._timer.Stop();

                // The size log reports the level and the compressed size. For example, 524,288
                // bytes logs as 0.5 MB.
                compressedBytes = outStream.ToArray();
                _logger.Information($"Size after compression (Level:  {compressionLevel.ToString()}) " + ((float)compressedBytes.Length / 1024 / 1024).ToString() + " MB");
                _logger.Information("ShieldedFile compressed in " + TimeSpan.FromMilliseconds(this._timer.ElapsedMilliseconds).TotalSeconds.ToString() + " seconds");

                return compressedBytes;

            }
            finally
            {
            }
        }

        /// <summary>
        /// Decompresses the whole input into memory. The timed span covers the copy and the ToArray
        /// call.
        /// </summary>
        public async Task<byte[]> UnCompress(byte[] contentBytes)
        {
            this._timer.Restart();
            using var resultStream = new MemoryStream();
            using var compressedFileStream = new MemoryStream(contentBytes);
            await using var brotliStream = new BrotliStream(compressedFileStream, CompressionMode.Decompress);
            await brotliStream.CopyToAsync(resultStream);

            var resultData = resultStream.ToArray();
            this._timer.Stop();
            _logger.Information("ShieldedFile uncompressed in " + TimeSpan.FromMilliseconds(this._timer.ElapsedMilliseconds).TotalSeconds.ToString() + " seconds");

            return resultData;
        }
    }
}
