using System.IO;

namespace bridaRex.AntiRansomware.Agent.Communication.Helper
{
    /// <summary>
    /// Writes one key of an INI file, keeping the rest of the file as it is.
    /// </summary>
    public class IniEditor
    {
        private readonly string _path;

        public IniEditor(string path)
        {
            _path = path;
        }

        public void Write(string key, string value, string section)
        {
            var lines = File.Exists(_path) ? File.ReadAllLines(_path).ToList() : new List<string>();
            var header = $"[{section}]";
            var start = lines.FindIndex(l => l.Trim().Equals(header, StringComparison.OrdinalIgnoreCase));
            if (start < 0)
            {
                lines.Add(header);
                lines.Add($"{key}={value}");
            }
            else
            {
                // The section runs until the next header or the end of the file.
                var end = lines.FindIndex(start + 1, l => l.TrimStart().StartsWith("["));
                if (end < 0)
                    end = lines.Count;
                var index = lines.FindIndex(start + 1, end - start - 1,
                    l => l.Split('=')[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                    lines.Insert(end, $"{key}={value}");
                else
                    lines[index] = $"{key}={value}";
            }
            File.WriteAllLines(_path, lines);
        }
    }
}
