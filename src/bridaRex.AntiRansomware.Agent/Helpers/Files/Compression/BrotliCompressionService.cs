/*
 * Compresses and decompresses whole byte arrays in memory with Brotli, logging sizes and elapsed
 * time through Serilog. Both methods restart and stop the one Stopwatch held by the instance, so
 * each timing log reflects whichever call last restarted it.
 */
using Serilog;
using bridaRex.AntiRansomware.Agent.Infrastructure.Compression;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace bridaRex.AntiRansomware.Agent.Helpers.Files.Compression
{
    public class BrotliCompressionService : ICompressionService
    {
        private static readonly ILogger _logger = Log.ForContext<BrotliCompressionService>();
        private readonly Stopwatch _timer = new();

        public async Task<byte[]> Compress(byte[] contentBytes, string fileName, CompressionLevel compressionLevel)
        {
            // Divides by 1024*1024 in float, so 3,145,728 bytes logs as 3 MB.
            _logger.Information($"Size before compression: {(contentBytes.Length / (1024f * 1024f))} MB");

            _timer.Restart();

            using var outStream = new MemoryStream();

            // The Brotli stream must be disposed, which ends this block, before ToArray so its
            // final compressed block is flushed into outStream. ToArray still works after the
            // stream is closed.
            await using (var compressionStream = new BrotliStream(outStream, compressionLevel))
            {
                await compressionStream.WriteAsync(contentBytes);
            }

            _timer.Stop();

            var compressedBytes = outStream.ToArray();
            _logger.Information($"Size after compression (Level: {compressionLevel}): {(compressedBytes.Length / (1024f * 1024f))} MB");

            // Elapsed time is cut to whole milliseconds before conversion, so 1,500 ms logs as 1.5
            // seconds.
            _logger.Information($"ShieldedFile compressed in {TimeSpan.FromMilliseconds(_timer.ElapsedMilliseconds).TotalSeconds} seconds");

            return compressedBytes;
        }

        public async Task<byte[]> UnCompress(byte[] contentBytes)
        {
            _timer.Restart();

            using var outputMemStream = new MemoryStream();
            using var compressedStream = new MemoryStream(contentBytes);

            await using (var brotliInputStream = new BrotliStream(compressedStream, CompressionMode.Decompress))
            {
                await brotliInputStream.CopyToAsync(outputMemStream);
            }

            var decompressedBytes = outputMemStream.ToArray();

            _timer.Stop();

            _logger.Information($"ShieldedFile uncompressed in {TimeSpan.FromMilliseconds(_timer.ElapsedMilliseconds).TotalSeconds} seconds");

            return decompressedBytes;
        }
    }
}
