/*
 * Holds the agent's device identity and its persisted settings. Start computes the device id from
 * the Windows providers. The static members read and write named values under one key in the
 * 64-bit view of HKEY_LOCAL_MACHINE: SetActivatedData stores what activation returns, and the Get
 * methods read it back, with a default for any value that is missing.
 */
using bridaRex.AntiRansomware.Agent.Communication;
using bridaRex.AntiRansomware.Agent.Configuration.Device;
using bridaRex.AntiRansomware.Agent.Devices.DeviceIdprovider;
using Microsoft.Win32;
using System.Threading.Tasks;
using Device = bridaRex.AntiRansomware.Agent.Configuration.Device.Device;

namespace bridaRex.AntiRansomware.Agent.Devices
{
    public class RegistrationService
    {
        const string KeyPath = @"SOFTWARE\bridaRex\ARW\";

        public Device Device { get; set; }

        public RegistrationService(EndPointServiceConfigurations configs) { }

        public static void Init(EndPointServiceConfigurations configs) { }

        public void Start() { Device = GetCurrentDevice(); }

        /// <summary>
        /// The id is built from the machine id, then the machine GUID, then the product id, and
        /// each step merges through a non-symmetric combine, so changing this order changes the
        /// resulting id.
        /// </summary>
        private Device GetCurrentDevice() => new Device()
        {
            UniqueIdentifier = new WindowsDeviceIdProvider()
                .UseMachineId()
                .UseMachineGuid()
                .UseProductId()
                .DeviceId
        };

        internal static RegistryKey GetBaseKeyResource() => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

        public static void RemoveApplicationKeys()
        {
            using var baseKey = GetBaseKeyResource();
            // DeleteSubKey throws when the key does not exist.
            baseKey?.DeleteSubKey(KeyPath);
        }

        internal static void CreateKeyToRegistry<T>(string key, T data)
        {
            // A null name or value writes nothing rather than failing.
            if (key == null || data == null)
                return;
            using var baseKey = GetBaseKeyResource();
            using var subKey = baseKey.CreateSubKey(KeyPath);
            // SetValue picks the registry type from the value: an int such as EpId is stored as a
            // number, while a bool is stored as the string "True" or "False", which IsActive later
            // reads back with bool.Parse.
            subKey?.SetValue(key, data);
        }
        internal static void SetActivatedData(string activationCode, DeviceLicence data)
        {
            CreateKeyToRegistry("IsActive", true);
            CreateKeyToRegistry("EpName", data.EndPointName);
            CreateKeyToRegistry("EpId", data.EndpointId);
            CreateKeyToRegistry("AgentCode", activationCode);
            CreateKeyToRegistry("EpCode", data.EndPointCode);
            CreateKeyToRegistry("Token", data.Token);
        }

        public static string GetToken() => GetValue("Token", "");

        public static string GetApiUri() => GetValue("URI", "https://test-api.example");

        public static string GetActivationCode() => GetValue("AgentCode", "");

        /// <summary>
        /// A missing value gives "0", so the id is 0, and a non-numeric value makes int.Parse
        /// throw.
        /// </summary>
        public static int GetEndpointId() => int.Parse(GetValue("EpId", "0"));

        public static string GetEndpointCode() => GetValue("EpCode", "");

        public static string GetEndpointName() => GetValue("EpName", "");

        public static string GetClientPath() => GetValue("ClientPath", "");

        public static string GetClientName() => GetValue("ClientName", "");

        public static bool IsActive() => bool.Parse(GetValue("isActive", "false"));

        public static string GetToolsPath() => GetValue("ToolsPath", "");

        public static string GetLocalVersion() => GetValue("Ver", "1.0.0.0");

        public static async Task AddApiUri(string path)
        {
            CreateKeyToRegistry("URI", path ?? "https://test-api.example");
        }

        public static async Task SetClientUIPath(string clientPath)
        {
            CreateKeyToRegistry("ClientPath", clientPath);
        }

        public static void SetLocalVersion(string version) => CreateKeyToRegistry("Ver", version);

        static string GetValue(string key, string defaultValue)
        {
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using RegistryKey subKey = baseKey.OpenSubKey(KeyPath);
            // The default is returned both when the key is absent and when the value is missing.
            return subKey?.GetValue(key, defaultValue)?.ToString() ?? defaultValue;
        }
    }
}
