/*
 * Compresses and decompresses whole byte arrays in memory with Brotli. It logs the sizes in
 * megabytes and the time each call takes. Both methods return a new array and leave the input
 * unchanged.
 */
using System.Diagnostics;
using System.IO.Compression;
using Serilog;

namespace bridaRex.AntiRansomware.Agent.Infrastructure.Compression
{
    public class BrotliCompressionService : ICompressionService
    {
        /// <summary>
        /// The stopwatch is an instance field and is restarted by each call, so elapsed time is
        /// that call's.
        /// </summary>
        private readonly Stopwatch _timer = new();

        private static readonly ILogger _logger = Log.ForContext<BrotliCompressionService>();

        public async Task<byte[]> Compress(byte[] contentBytes, string fileName, CompressionLevel compressionLevel)
        {
            // Float division keeps fractions; for example, 1,572,864 bytes logs as 1.5 MB rather
            // than 1.
            _logger.Information("Size before compression " + contentBytes.Length / 1024f / 1024f + " MB");
            _timer.Restart();
            await using var outStream = new MemoryStream();
            // Disposing the Brotli stream flushes the final block into outStream and also closes
            // it. MemoryStream.ToArray still works on a closed stream, so reading it afterwards is
            // valid.
            await using (var compressionStream = new BrotliStream(outStream, compressionLevel))
                await compressionStream.WriteAsync(contentBytes);

            _timer.Stop();
            var compressedBytes = outStream.ToArray();
            _logger.Information("Size after compression (Level:  " + compressionLevel + ") " + compressedBytes.Length / 1024f / 1024f + " MB");
            // ElapsedMilliseconds is converted to seconds; for example, 2500 ms logs as 2.5.
            _logger.Information("ShieldedFile compressed in " + TimeSpan.FromMilliseconds(_timer.ElapsedMilliseconds).TotalSeconds + " seconds");
            return compressedBytes;
        }

        public async Task<byte[]> UnCompress(byte[] contentBytes)
        {
            _timer.Restart();
            await using var resultStream = new MemoryStream();
            await using (var compressedFileStream = new MemoryStream(contentBytes))
            await using (var compressionStream = new BrotliStream(compressedFileStream, CompressionMode.Decompress))
                await compressionStream.CopyToAsync(resultStream);

            // Read only after the using block has finished, so the array holds all decompressed
            // data.
            var result = resultStream.ToArray();
            _timer.Stop();
            _logger.Information("ShieldedFile uncompressed in " + TimeSpan.FromMilliseconds(_timer.ElapsedMilliseconds).TotalSeconds + " seconds");
            return result;
        }
    }
}
