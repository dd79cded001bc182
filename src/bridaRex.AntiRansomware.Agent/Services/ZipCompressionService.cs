/*
 * Packs a byte array into an in-memory ZIP archive as a single entry and extracts it again,
 * logging sizes in MB and elapsed seconds. Unlike the other compressors, it uses the file name as
 * the entry name.
 */
using bridaRex.AntiRansomware.Agent.Infrastructure.Compression;
using System.Diagnostics;
using System.IO.Compression;

namespace bridaRex.AntiRansomware.Agent.Services
{
    public class ZipCompressionService : ICompressionService
    {
        private readonly static Serilog.ILogger _logger = Serilog.Log.ForContext<ZipCompressionService>();
        private readonly Stopwatch _timer = new Stopwatch();

        public async Task<byte[]> Compress(byte[] contentBytes, string fileName, CompressionLevel compressionLevel)
        {
            _logger.Information("Size before compression " + ((float)contentBytes.Length / 1024 / 1024).ToString() + " MB");

            try
            {
                _timer.Restart();
                using var outStream = new MemoryStream();
                // The leaveOpen argument is true, so disposing the archive does not dispose
                // outStream. Disposing the archive writes the central directory, so outStream is
                // read only after this block.
                using (var archive = new ZipArchive(outStream, ZipArchiveMode.Create, true))
                {
                    // The archive holds exactly one entry, named by fileName and compressed at the
                    // requested level.
                    var fileInArchive = archive.CreateEntry(fileName, compressionLevel);
                    // Objects in this block are disposed in reverse order, so the entry stream
                    // closes before the archive is finalised.
                    await using var entryStream = fileInArchive.Open();
                    using var fileToCompressStream = new MemoryStream(contentBytes);
                    await fileToCompressStream.CopyToAsync(entryStream);
                }
                _timer.Stop();
                byte[] compressedBytes;
                // Compression is complete, convert the MemoryStream to a byte array.
                compressedBytes = outStream.ToArray();

                _logger.Information($"Size after compression (Level:  {compressionLevel.ToString()}) " + ((float)compressedBytes.Length / 1024 / 1024).ToString() + " MB");
                _logger.Information("ShieldedFile compressed in " + TimeSpan.FromMilliseconds(_timer.ElapsedMilliseconds).TotalSeconds.ToString() + " seconds");

                return compressedBytes;
            }
            finally
            {
            }
        }

        public async Task<byte[]> UnCompress(byte[] contentBytes)
        {
            _timer.Restart();
            using var resultStream = new MemoryStream();
            using var compressedFileStream = new MemoryStream(contentBytes);
            using var zipArchive = new ZipArchive(compressedFileStream, ZipArchiveMode.Read);
            // Only the first entry is extracted. An archive with no entries makes First throw
            // InvalidOperationException.
            await zipArchive.Entries.First().Open().CopyToAsync(resultStream);

            var resultData = resultStream.ToArray();
            _timer.Stop();
            _logger.Information("ShieldedFile uncompressed in " + TimeSpan.FromMilliseconds(_timer.ElapsedMilliseconds).TotalSeconds.ToString() + " seconds");

            return resultData;
        }
    }
}
