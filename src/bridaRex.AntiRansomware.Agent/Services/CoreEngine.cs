/*
 * Single process-wide engine, reached through the lazily created Instance. It wires up protection,
 * licence, database, API, registration and detection services. Init must run before Start, because
 * it initialises the detection service that Start uses. Start ties detection shutdown to the
 * host's cancellation token.
 */
using bridaRex.AntiRansomware.Agent.Configuration;
using bridaRex.AntiRansomware.Agent.Detection;
using bridaRex.AntiRansomware.Agent.Devices;
using bridaRex.AntiRansomware.Agent.Infrastructure.Data;
using bridaRex.AntiRansomware.Agent.Licence;
using bridaRex.Antiransomware.Infrastructure.Communication;
using System.Threading;

namespace bridaRex.AntiRansomware.Agent.Services
{
    public class CoreEngine
    {
        static CoreEngine instance;
        public static CoreEngine Instance => instance ?? (instance = new CoreEngine());

        ServiceConfigurations configs;
        public Protection.ProtectionService ProtectionService;
        public LicenceManager LicenceService;
        public int? EndPointId { get; private set; }
        public CoreEngine() { }
        /// <summary>
        /// Initialises the services in the order shown, each from its own section of the
        /// configuration. EndPointId is read once at the end and is not refreshed afterwards.
        /// </summary>
        public void Init(ServiceConfigurations configurations)
        {
            configs = configurations;

            ProtectionService = new Protection.ProtectionService();
            LicenceService = new LicenceManager();
            DbManager.Init();
            ApiCommunicationService.Init(configs.ApiComunicationService);
            RegistrationService.Init(configs.EndPointService);
            DetectionService.Init(configs.DetectionService);

            EndPointId = RegistrationService.GetEndpointId();
        }
        public void Start(CancellationToken stoppingToken)
        {
            // Cancelling the token calls Stop, which stops detection.
            stoppingToken.Register(Stop);
            DetectionService.Start(stoppingToken);
        }
        public void Stop()
        {
            DetectionService.Stop();
        }
    }
}
