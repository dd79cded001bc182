/*
 * Derives the device id on macOS from the platform serial number and the SATA drive serial. Each
 * is read by a bash pipeline, hashed into a GUID and merged in the order the Use methods are
 * called.
 */
using System;

namespace bridaRex.AntiRansomware.Agent.Devices.DeviceIdprovider
{
    public class MacDeviceIdProvider : DeviceIdProviderBase
    {
        /// <summary>
        /// The serial number is turned into a GUID, since it is not in GUID form.
        /// </summary>
        public MacDeviceIdProvider UseIOPlatformSerialNumber()
        {
            var uuid = Execute("ioreg -l | grep IOPlatformSerialNumber | sed 's/.*= //' | sed 's/\"//g'");
            var id = ToGuid(uuid);

            CalculateDeviceId(id);

            return this;
        }

        public MacDeviceIdProvider UseSystemDriveSerialNumber()
        {
            var uuid = Execute(@"system_profiler SPSerialATADataType | sed -En 's/.*Serial Number: ([\d\w]*)/\1/p'");
            var id = ToGuid(uuid);

            CalculateDeviceId(id);

            return this;
        }

        private string Execute(string command)
        {
            // Inner double quotes are escaped so the whole pipeline stays one bash -c argument,
            // and surrounding whitespace and line breaks are trimmed from the output.
            return RunWithShell("/bin/bash", "-c \"" + command.Replace("\"", "\\\"") + "\"").Trim('\r').Trim('\n').TrimEnd().TrimStart();
        }
    }
}
