using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace bridaRex.AntiRansomware.Agent.Devices.DeviceIdprovider
{
    /// <summary>
    /// The machine and product ids are parsed with Guid.Parse, which throws when the content is not
    /// in GUID form; the board serial is turned into one.
    /// </summary>
    public class LinuxDeviceIdProvider : DeviceIdProviderBase
    {
        public LinuxDeviceIdProvider UseMachineID()
        {
            string uuid = string.Empty;

            string path = "/var/lib/dbus/machine-id";

            if (File.Exists(path)) uuid = getFromFile(path, false);
            else
            {
                // Without the dbus copy, the system machine id is used; when that file is missing
                // too, getFromFile returns empty and no value is added.
                path = "/etc/machine-id";
                uuid = getFromFile(path, false);
            }

            if (uuid != string.Empty) CalculateDeviceId(Guid.Parse(uuid));

            return this;
        }

        public LinuxDeviceIdProvider UseProductUUID()
        {
            string uuid = string.Empty;

            string path = "/sys/class/dmi/id/product_uuid";

            if (File.Exists(path)) uuid = getFromFile(path, false);

            if (uuid != string.Empty) CalculateDeviceId(Guid.Parse(uuid));

            return this;
        }

        public LinuxDeviceIdProvider UseCPUInfo()
        {
            string uuid = string.Empty;

            string path = "/proc/cpuinfo";

            // The CPU info is MD5-hashed into 32 hex digits, which Guid.Parse accepts as the
            // format with no dashes.
            if (File.Exists(path)) uuid = getFromFile(path, true);

            if (uuid != string.Empty) CalculateDeviceId(Guid.Parse(uuid));

            return this;
        }

        public LinuxDeviceIdProvider UseMotherboardSerialNumber()
        {
            string uuid = string.Empty;

            string path = "/sys/class/dmi/id/board_serial";

            if (File.Exists(path)) uuid = getFromFile(path, false);

            if (uuid != string.Empty) CalculateDeviceId(ToGuid(uuid));

            return this;
        }

        /// <summary>
        /// Any read or hash failure returns an empty string, which callers take as "source not
        /// available".
        /// </summary>
        private string getFromFile(string path, bool hashContents)
        {
            try
            {
                string contents;
                using (StreamReader sr = File.OpenText(path))
                {
                    contents = sr.ReadToEnd();
                }

                // The CPU clock figure changes from one read to the next, so it is left out.
                contents = string.Join("\n", contents.Trim().Split('\n').Where(line => !line.StartsWith("cpu MHz")));

                if (!hashContents)
                {
                    return contents;
                }

                using (MD5 md5 = System.Security.Cryptography.MD5.Create())
                {
                    var hashBytes = md5.ComputeHash(Encoding.ASCII.GetBytes(contents));

                    return BitConverter.ToString(hashBytes).Replace("-", "").ToUpper();
                }
            }
            catch
            {
            }

            return string.Empty;
        }
    }
}
