/*
 * Contract for compressing a byte array at a given level and restoring it.
 */
using System.IO.Compression;

namespace bridaRex.AntiRansomware.Agent.Services
{
    public interface ICompressionService
    {
        Task<byte[]> Compress(byte[] contentBytes, string fileName, CompressionLevel compressionLevel);
        Task<byte[]> UnCompress(byte[] contentBytes);
    }
}
