/*
 * Contract for turning a byte array into compressed bytes and back, with a chosen level.
 */
using System.IO.Compression;

namespace bridaRex.AntiRansomware.Agent.Infrastructure.Compression
{
    public interface ICompressionService
    {
        Task<byte[]> Compress(byte[] contentBytes, string fileName, CompressionLevel compressionLevel);
        Task<byte[]> UnCompress(byte[] contentBytes);
    }
}
