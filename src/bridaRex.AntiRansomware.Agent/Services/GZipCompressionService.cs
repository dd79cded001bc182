/*
 * Compresses and decompresses whole byte arrays in memory with GZip, logging sizes in MB and
 * elapsed seconds. The file name parameter comes from the shared interface.
 */
using bridaRex.AntiRansomware.Agent.Infrastructure.Compression;
using System.Diagnostics;
using System.IO.Compression;

namespace bridaRex.AntiRansomware.Agent.Services
{
    /// <summary>
    /// GZip works as a tradeoff between speed and compression rate, it is faster than Brotli.
    /// </summary>
    public class GZipCompressionService : ICompressionService
    {
        private readonly static Serilog.ILogger _logger = Serilog.Log.ForContext<GZipCompressionService>();
        /// <summary>
        /// The timer is shared by Compress and UnCompress and restarted by each call, so each reported
        /// time is that call's.
        /// </summary>
        private readonly Stopwatch _timer = new Stopwatch();

        public async Task<byte[]> Compress(byte[] contentBytes, string fileName, CompressionLevel compressionLevel)
        {
            // Size is in MB, divided by 1024 twice. For example, 1,048,576 bytes logs as 1 MB.
            _logger.Information("Size before compression " + ((float)contentBytes.Length / 1024 / 1024).ToString() + " MB");

            try
            {
                this._timer.Restart();

                using var outStream = new MemoryStream();
                // The GZip stream is disposed at the end of this statement, which writes the
                // trailer. outStream is read only after that, so the output is complete. The timer
                // stops after disposal and includes the flush.
                await using (var compressionStream = new GZipStream(outStream, compressionLevel))
                    await compressionStream.WriteAsync(contentBytes);

                this._timer.Stop();

                var compressedBytes = outStream.ToArray();
                _logger.Information($"Size after compression (Level:  {compressionLevel.ToString()}) " + ((float)compressedBytes.Length / 1024 / 1024).ToString() + " MB");
                _logger.Information("ShieldedFile compressed in " + TimeSpan.FromMilliseconds(this._timer.ElapsedMilliseconds).TotalSeconds.ToString() + " seconds");

                return compressedBytes;
            }
            finally
            {

            }
        }
        /// <summary>
        /// Decompresses the whole input. Invalid GZip data makes the read throw, and no result is
        /// logged in that case.
        /// </summary>
        public async Task<byte[]> UnCompress(byte[] contentBytes)
        {
            this._timer.Restart();

            using var resultStream = new MemoryStream();
            using var compressedFileStream = new MemoryStream(contentBytes);
            await using var gZipStream = new GZipStream(compressedFileStream, CompressionMode.Decompress);
            await gZipStream.CopyToAsync(resultStream);

            var resultData = resultStream.ToArray();
            this._timer.Stop();
            _logger.Information("ShieldedFile uncompressed in " + TimeSpan.FromMilliseconds(this._timer.ElapsedMilliseconds).TotalSeconds.ToString() + " seconds");

            return resultData;

        }
    }
}
