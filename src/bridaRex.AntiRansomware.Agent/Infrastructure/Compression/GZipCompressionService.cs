/*
 * Compresses and decompresses whole byte arrays in memory in GZip format. It logs sizes in
 * megabytes and the time each call takes. The stopwatch is restarted by each call, so the logged
 * time covers only that call.
 */
using System.Diagnostics;
using System.IO.Compression;
using Serilog;

namespace bridaRex.AntiRansomware.Agent.Infrastructure.Compression
{
    public class GZipCompressionService : ICompressionService
    {
        private readonly Stopwatch _timer = new();

        private static readonly ILogger _logger = Log.ForContext<GZipCompressionService>();

        public async Task<byte[]> Compress(byte[] contentBytes, string fileName, CompressionLevel compressionLevel)
        {
            _logger.Information("Size before compression " + contentBytes.Length / 1024f / 1024f + " MB");
            _timer.Restart();
            await using var outStream = new MemoryStream();
            // Leaving this block disposes the GZip stream, which writes the trailer into outStream
            // before it is read.
            await using (var compressionStream = new GZipStream(outStream, compressionLevel))
                await compressionStream.WriteAsync(contentBytes);

            _timer.Stop();
            // ToArray works on the now-closed MemoryStream and returns the complete GZip data.
            var compressedBytes = outStream.ToArray();
            _logger.Information("Size after compression (Level:  " + compressionLevel + ") " + compressedBytes.Length / 1024f / 1024f + " MB");
            _logger.Information("ShieldedFile compressed in " + TimeSpan.FromMilliseconds(_timer.ElapsedMilliseconds).TotalSeconds + " seconds");
            return compressedBytes;
        }

        /// <summary>
        /// Expects GZip data; the whole decompressed output is buffered in memory before it is
        /// returned.
        /// </summary>
        public async Task<byte[]> UnCompress(byte[] contentBytes)
        {
            _timer.Restart();
            await using var resultStream = new MemoryStream();
            await using (var compressedFileStream = new MemoryStream(contentBytes))
            await using (var compressionStream = new GZipStream(compressedFileStream, CompressionMode.Decompress))
                await compressionStream.CopyToAsync(resultStream);

            // Copied out only once decompression has finished.
            var result = resultStream.ToArray();
            _timer.Stop();
            _logger.Information("ShieldedFile uncompressed in " + TimeSpan.FromMilliseconds(_timer.ElapsedMilliseconds).TotalSeconds + " seconds");
            return result;
        }
    }
}
