/*
 * Metadata for one protected file, sent as query parameters by FillRequest. DirectoryId and
 * CompressionLevel are left out while null. By default Status is 1 and both engines are "None".
 */
namespace bridaRex.Antiransomware.Infrastructure.Communication
{
    public class ShieldedFile
    {
        public string FileGuid { get; set; }
        public string FileName { get; set; }
        public string FileDescription { get; set; }
        public long? DirectoryId { get; set; }
        public int Status { get; set; } = 1;
        public string FilePath  { get; set; }
        public long  FileSize { get; set; }
        public string CompressionEngine { get; set; } = "None";
        public string EncryptionType { get; set; } = "None";
        public string CompressionLevel { get; set; }
    }
}
