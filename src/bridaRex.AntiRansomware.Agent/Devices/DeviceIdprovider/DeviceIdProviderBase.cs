/*
 * Builds one device GUID from several machine values. Subclasses read each value, turn it into a
 * GUID through ToGuid or Guid.Parse, and pass it to CalculateDeviceId, which folds it into the
 * shared DeviceId field. RunWithShell returns the standard output of an external command. Combine
 * is not symmetric, so the order in which values are added changes the final id.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace bridaRex.AntiRansomware.Agent.Devices.DeviceIdprovider
{
    public abstract class DeviceIdProviderBase
    {
        public Guid DeviceId = Guid.Empty;

        /// <summary>
        /// The first value is stored unchanged, and each later one is merged with the running id
        /// through Combine.
        /// </summary>
        protected void CalculateDeviceId(Guid value) => DeviceId = DeviceId == Guid.Empty ? value : Combine(DeviceId, value);

        /// <summary>
        /// A value in GUID form is taken as it is; any other value, such as a vendor serial number,
        /// is MD5-hashed into one.
        /// </summary>
        protected static Guid ToGuid(string value)
        {
            if (Guid.TryParse(value, out var id))
                return id;

            // An MD5 digest is 16 bytes, which is exactly what the Guid byte constructor takes.
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(value)));
        }

        protected Guid Combine(Guid x, Guid y)
        {
            try
            {
                var xArray = x.ToByteArray();
                var yArray = y.ToByteArray();

                // The low 8 bytes of x are XORed with the high 8 of y, and the high 8 of x with
                // the low 8 of y, so Combine(a, b) and Combine(b, a) generally differ.
                return new Guid(BitConverter.GetBytes(BitConverter.ToUInt64(xArray, 0)
                    ^ BitConverter.ToUInt64(yArray, 8))
                    .Concat(BitConverter.GetBytes(BitConverter.ToUInt64(xArray, 8)
                    ^ BitConverter.ToUInt64(yArray, 0)))
                    .ToArray());
            }
            catch { return y; }

        }

        protected string RunWithShell(string shell, string command)
        {
            var startInfo = new ProcessStartInfo();
            startInfo.FileName = shell;
            startInfo.Arguments = command;
            startInfo.RedirectStandardOutput = true;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;

            using (var process = Process.Start(startInfo))
            {
                // When Process.Start returns null, the method returns null.
                process?.WaitForExit();

                var result = process?.StandardOutput.ReadToEnd();

                return result;
            }
        }
    }
}
