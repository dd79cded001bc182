namespace bridaRex.AntiRansomware.Agent.Communication;

/// <summary>
/// Activation data for this endpoint, as RegistrationService.SetActivatedData stores it.
/// </summary>
public class DeviceLicence
{
    public string EndPointName { get; set; }
    public int? EndpointId { get; set; }
    public string EndPointCode { get; set; }
    public string Token { get; set; }
}
