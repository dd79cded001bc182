using bridaRex.AntiRansomware.Agent.Protos;

namespace bridaRex.AntiRansomware.Agent.Models;

/// <summary>
/// Alert sent to the user.
/// </summary>
public class NotificationRequest
{
    public AlertType AlertType { get; set; }
    public string Message { get; set; }
}
