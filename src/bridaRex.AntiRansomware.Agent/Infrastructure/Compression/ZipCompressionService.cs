/*
 * Stores the input bytes as one named entry in a new zip archive held in memory. UnCompress
 * returns the contents of the archive's first entry. Both methods log timing, and Compress also
 * logs sizes in megabytes.
 */
using System.Diagnostics;
using System.IO.Compression;
using Serilog;

namespace bridaRex.AntiRansomware.Agent.Infrastructure.Compression
{
    public class ZipCompressionService : ICompressionService
    {
        private readonly Stopwatch _timer = new();

        private static readonly ILogger _logger = Log.ForContext<ZipCompressionService>();

        public async Task<byte[]> Compress(byte[] contentBytes, string fileName, CompressionLevel compressionLevel)
        {
            _logger.Information("Size before compression " + contentBytes.Length / 1024f / 1024f + " MB");
            _timer.Restart();
            await using var outStream = new MemoryStream();
            // leaveOpen is true so outStream survives disposal of the archive, which writes the
            // central directory. ToArray must therefore come after this block.
            using (var archive = new ZipArchive(outStream, ZipArchiveMode.Create, true))
            {
                // fileName becomes the entry's name inside the archive.
                var fileInArchive = archive.CreateEntry(fileName, compressionLevel);
                await using var entryStream = fileInArchive.Open();
                using var fileToCompressStream = new MemoryStream(contentBytes);
                await fileToCompressStream.CopyToAsync(entryStream);
            }
            _timer.Stop();
            var compressedBytes = outStream.ToArray();
            _logger.Information("Size after compression (Level:  " + compressionLevel + ") " + compressedBytes.Length / 1024f / 1024f + " MB");
            _logger.Information("ShieldedFile compressed in " + TimeSpan.FromMilliseconds(_timer.ElapsedMilliseconds).TotalSeconds + " seconds");
            return compressedBytes;
        }

        public async Task<byte[]> UnCompress(byte[] contentBytes)
        {
            _timer.Restart();

            await using var resultStream = new MemoryStream();

            await using var compressedFileStream = new MemoryStream(contentBytes);
            using var zipArchive = new ZipArchive(compressedFileStream, ZipArchiveMode.Read);
            // Only the first entry is read; an archive with no entries makes First throw
            // InvalidOperationException.
            await zipArchive.Entries.First().Open().CopyToAsync(resultStream);
            var result = resultStream.ToArray();
            _timer.Stop();
            _logger.Information("ShieldedFile uncompressed in " + TimeSpan.FromMilliseconds(_timer.ElapsedMilliseconds).TotalSeconds + " seconds");
            return result;
        }

    }
}
