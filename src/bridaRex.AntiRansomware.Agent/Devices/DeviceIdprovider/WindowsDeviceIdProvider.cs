/*
 * Derives the device id on Windows from three registry values under HKEY_LOCAL_MACHINE, merging
 * each into DeviceId in the order its Use method is called. Lookups try the 32-bit registry view
 * first, then the 64-bit one, and take the first non-empty value found.
 */
using Microsoft.Win32;
using System;

namespace bridaRex.AntiRansomware.Agent.Devices.DeviceIdprovider
{
    public class WindowsDeviceIdProvider : DeviceIdProviderBase
    {
        readonly RegistryView[] views = { RegistryView.Registry32, RegistryView.Registry64 };

        public WindowsDeviceIdProvider UseMachineId()
        {
            // A value that is not in GUID form makes Guid.Parse throw, and that is swallowed here,
            // so nothing is added to the id.
            try
            {
                var machineId = Guid.Parse(getFromRegistery(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\SQMClient", "MachineId"));
                CalculateDeviceId(machineId);
            }
            catch
            {
            }

            return this;
        }

        public WindowsDeviceIdProvider UseProductId()
        {
            string productId = getFromRegistery(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductId");

            productId = productId.Replace("-", "");
            // Example: a 20-digit id with its dashes removed is padded with twelve '0' digits to
            // reach 32, then split 8-4-4-4-12 into GUID form; an id with non-hex characters is
            // hashed instead.
            productId = productId.PadRight(32, '0');

            var id = ToGuid($"{productId.Substring(0, 8)}-{productId.Substring(8, 4)}-{productId.Substring(12, 4)}-{productId.Substring(16, 4)}-{productId.Substring(20, 12)}");

            CalculateDeviceId(id);

            return this;
        }

        public WindowsDeviceIdProvider UseMachineGuid()
        {         
            // Unlike UseMachineId, a Guid.Parse failure here is not caught and reaches the caller.
            var id = Guid.Parse(getFromRegistery(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Cryptography", "MachineGuid"));
            
            CalculateDeviceId(id);

            return this;
        }

        private string getFromRegistery(RegistryHive hive, string keyName, string valueName, Func<string, string> formatter = null)
        {
            foreach (var view in views)
            {
                try
                {
                    // Each view is opened separately, so an error in one view is ignored and the
                    // next view is tried.
                    using (var hklm = RegistryKey.OpenBaseKey(hive, view))
                    using (var key = hklm.OpenSubKey(keyName))
                        if (key != null)
                        {
                            var valueString = (key?.GetValue(valueName) ?? string.Empty).ToString();
                            if (!string.IsNullOrEmpty(valueString))
                            {
                                // The optional formatter, when given, reshapes the raw value
                                // before it is returned.
                                return formatter?.Invoke(valueString) ?? valueString;
                            }
                        }
                }
                catch
                {
                }
            }

            // When neither view has a non-empty value, a freshly generated GUID string is
            // returned.
            return Guid.NewGuid().ToString();
        }
    }
}
