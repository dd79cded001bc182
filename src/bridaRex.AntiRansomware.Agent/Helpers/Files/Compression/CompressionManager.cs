/*
 * Compresses and expands whole files held in memory as byte arrays. The factory maps a
 * CompressionEngine value to a service, and the GZip and Zip services shown here log sizes and
 * durations around each call. The two formats differ: Zip wraps the bytes in a named archive
 * entry, while GZip writes a bare compressed stream.
 */
using bridaRex.AntiRansomware.Agent.Enums;
using bridaRex.AntiRansomware.Agent.Infrastructure.Compression;
using System.Diagnostics;
using System.IO.Compression;
using System.IO;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace bridaRex.AntiRansomware.Agent.Helpers.Files.Compression
{
    public class CompressionServiceFactory
    {
        /// <summary>
        /// An engine value with no case here throws NotImplementedException.
        /// </summary>
        public ICompressionService GetCompressionService(CompressionEngine compressionEngine) =>
            compressionEngine switch
            {
                CompressionEngine.Zip => new ZipCompressionService(),
                CompressionEngine.GZip => new GZipCompressionService(),
                CompressionEngine.Brotli => new BrotliCompressionService(),
                _ => throw new NotImplementedException($"Compression engine {compressionEngine} is not implemented.")
            };
    }

    public class GZipCompressionService : ICompressionService
    {
        private static readonly Serilog.ILogger _logger = Serilog.Log.ForContext<GZipCompressionService>();

        /// <summary>
        /// One stopwatch per instance is shared by Compress and UnCompress and is restarted at the
        /// start of each.
        /// </summary>
        private readonly Stopwatch _timer = new Stopwatch();

        public async Task<byte[]> Compress(byte[] contentBytes, string fileName, CompressionLevel compressionLevel)
        {
            // Sizes are logged in megabytes, so 3,145,728 bytes divided by 1024 twice logs as 3.
            _logger.Information($"Size before compression: {contentBytes.Length / 1024f / 1024f} MB");

            _timer.Restart();
            using var outStream = new MemoryStream();

            // The GZip stream is disposed before ToArray so that its buffered data and trailer
            // reach outStream, and reading earlier would give incomplete output.
            await using (var compressionStream = new GZipStream(outStream, compressionLevel))
            {
                await compressionStream.WriteAsync(contentBytes);
            }

            _timer.Stop();

            var compressedBytes = outStream.ToArray();

            _logger.Information($"Size after compression (Level: {compressionLevel}): {compressedBytes.Length / 1024f / 1024f} MB");
            // ElapsedMilliseconds is converted to seconds, so 1500 ms logs as 1.5.
            _logger.Information($"ShieldedFile compressed in {TimeSpan.FromMilliseconds(_timer.ElapsedMilliseconds).TotalSeconds} seconds");

            return compressedBytes;
        }

        public async Task<byte[]> UnCompress(byte[] contentBytes)
        {
            _timer.Restart();

            await using var memoryStream = new MemoryStream(contentBytes);
            await using var decompressor = new GZipStream(memoryStream, CompressionMode.Decompress);
            await using var resultStream = new MemoryStream();

            await decompressor.CopyToAsync(resultStream);

            var result = resultStream.ToArray();

            _timer.Stop();

            _logger.Information($"ShieldedFile uncompressed in {TimeSpan.FromMilliseconds(_timer.ElapsedMilliseconds).TotalSeconds} seconds");

            return result;
        }
    }

    public class ZipCompressionService : ICompressionService
    {
        private static readonly Serilog.ILogger _logger = Serilog.Log.ForContext<ZipCompressionService>();

        private readonly Stopwatch _timer = new Stopwatch();

        public async Task<byte[]> Compress(byte[] contentBytes, string fileName, CompressionLevel compressionLevel)
        {
            _logger.Information($"Size before compression: {contentBytes.Length / 1024f / 1024f} MB");

            _timer.Restart();
            using var outStream = new MemoryStream();
            // leaveOpen is true so outStream stays usable after the archive is disposed. Disposing
            // the archive is what writes the finished entry and directory, so ToArray waits until
            // after this block.
            using (var archive = new ZipArchive(outStream, ZipArchiveMode.Create, true))
            {
                var fileInArchive = archive.CreateEntry(fileName, compressionLevel);
                await using var entryStream = fileInArchive.Open();

                using (var fileToCompressStream = new MemoryStream(contentBytes))
                {
                    await fileToCompressStream.CopyToAsync(entryStream);
                }
            }

            _timer.Stop();

            var compressedBytes = outStream.ToArray();

            _logger.Information($"Size after compression (Level: {compressionLevel}): {compressedBytes.Length / 1024f / 1024f} MB");
            _logger.Information($"ShieldedFile compressed in {TimeSpan.FromMilliseconds(_timer.ElapsedMilliseconds).TotalSeconds} seconds");

            return compressedBytes;
        }

        public async Task<byte[]> UnCompress(byte[] contentBytes)
        {
            _timer.Restart();

            using var resultStream = new MemoryStream();
            using var compressedFileStream = new MemoryStream(contentBytes);
            using var zipArchive = new ZipArchive(compressedFileStream, ZipArchiveMode.Read);

            // Only the first entry is read, and an archive with no entries makes First throw
            // InvalidOperationException.
            var zipArchiveEntry = zipArchive.Entries.First();
            await zipArchiveEntry.Open().CopyToAsync(resultStream);

            var result = resultStream.ToArray();

            _timer.Stop();

            _logger.Information($"ShieldedFile uncompressed in {TimeSpan.FromMilliseconds(_timer.ElapsedMilliseconds).TotalSeconds} seconds");

            return result;
        }
    }
}
