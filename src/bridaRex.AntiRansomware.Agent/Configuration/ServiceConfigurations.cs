/*
 * Root of the service configuration tree, with one object per service area (detection, scheduled
 * jobs, API communication, endpoint and shield), each built from the same list of stored setting
 * entities.
 */
using System.Collections.Generic;
using bridaRex.AntiRansomware.Agent.Configuration.Communication;
using bridaRex.AntiRansomware.Agent.Configuration.Detection;
using bridaRex.AntiRansomware.Agent.Configuration.Device;
using bridaRex.AntiRansomware.Agent.Configuration.Infrastructure;
using bridaRex.AntiRansomware.Agent.Configuration.Shield;
using bridaRex.AntiRansomware.Agent.Entities;

namespace bridaRex.AntiRansomware.Agent.Configuration
{
    public class ServiceConfigurations
    {
        public DetectionServiceConfiguration DetectionService { get; set; } = new();
        public ScheduledJobsServiceConfiguration ScheduledJobsService { get; set; } = new();
        public ApiCommunicationServiceConfiguration ApiComunicationService { get; set; } = new();
        public EndPointServiceConfigurations EndPointService { get; set; } = new();
        public ShieldServiceConfiguration ShieldService { get; set; } = new();
        /// <summary>
        /// Passes the whole, unfiltered list to each section factory. The property initializers run
        /// first and are then overwritten, so sections whose factory returns null end up null. As
        /// shown, only ApiComunicationService and DetectionService come back non-null. A null list
        /// still yields an object, with an empty ApiUrl.
        /// </summary>
        public static ServiceConfigurations? FromSettings(List<SettingEntity>? allSettings)
        {
            return new()
            {
                ApiComunicationService = ApiCommunicationServiceConfiguration.FromSettings(allSettings),
                DetectionService = DetectionServiceConfiguration.FromSettings(allSettings),
                ScheduledJobsService = ScheduledJobsServiceConfiguration.FromSettings(allSettings),
                EndPointService = EndPointServiceConfigurations.FromSettings(allSettings),
                ShieldService = ShieldServiceConfiguration.FromSettings(allSettings)
            };
        }
    }
}
