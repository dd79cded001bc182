/*
 * Static file utilities that list every file under a path, read a file and Brotli-compress it,
 * extract names and parent directories, append lines to a desktop log, and convert lengths through
 * SizeFormatter. All compression goes through one shared factory instance.
 */
using bridaRex.AntiRansomware.Agent.Helpers.Files.Compression;
using bridaRex.AntiRansomware.Agent.Enums;
using bridaRex.AntiRansomware.Agent.Types.Enums;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace bridaRex.AntiRansomware.Agent.Infrastructure.Helpers
{
    public static class FileHelper
    {
        private static readonly CompressionServiceFactory _compressionServiceFactory = new CompressionServiceFactory();

        public static double GetSize(this FileInfo fileInfo, SizeUnit sizeUnit)
        {
            return fileInfo.Length.ToSize(sizeUnit);
        }

        /// <summary>
        /// A path to an existing file returns just that path. Otherwise the directory's own files
        /// come first, followed by each subdirectory's files, gathered depth-first. A missing
        /// directory makes Directory.GetFiles throw.
        /// </summary>
        public static string[] RecursiveGetFiles(string directory)
        {
            var fileItem = new FileInfo(directory);

            if (fileItem.Exists)
                return new[] { directory };

            string[] mainFiles = Directory.GetFiles(directory);
            string[] directories = Directory.GetDirectories(directory);

            foreach (var dir in directories)
            {
                var subDirectoryFiles = RecursiveGetFiles(dir);
                mainFiles = mainFiles.Concat(subDirectoryFiles).ToArray();
            }

            return mainFiles;
        }

        /// <summary>
        /// Reads the whole file into memory and returns only the compressed bytes, leaving the file
        /// on disk unchanged.
        /// </summary>
        public static async Task<byte[]> Compress(string fullPath)
        {
            var fileBytes = await File.ReadAllBytesAsync(fullPath);
            var fileName = GetFileNameFromPath(fullPath);

            return await _compressionServiceFactory
                .GetCompressionService(CompressionEngine.Brotli)
                .Compress(fileBytes, fileName, CompressionLevel.Optimal);
        }

        /// <summary>
        /// Backslashes become slashes so that both separators split the path. For example,
        /// C:\docs\a.txt gives a.txt, and a trailing separator gives an empty string.
        /// </summary>
        public static string GetFileNameFromPath(string path) => path.Replace('\\', '/').Split('/').Last();

        public static void WriteLog(string strFileName, string strMessage)
        {
            FileStream objFilestream = new FileStream($"{Environment.GetFolderPath(Environment.SpecialFolder.Desktop)}\\{strFileName}", FileMode.Append, FileAccess.Write);

            StreamWriter objStreamWriter = new StreamWriter(objFilestream);

            objStreamWriter.WriteLine(strMessage);

            // Closing the writer first flushes its buffered line into the file stream.
            objStreamWriter.Close();

            objFilestream.Close();
        }

        public static bool IsDirectory(string path)
        {
            return File.GetAttributes(path).HasFlag(FileAttributes.Directory);
        }

        public static string GetDirectoryPath(string filePath)
        {
            return Path.GetDirectoryName(filePath);
        }

    }
}
