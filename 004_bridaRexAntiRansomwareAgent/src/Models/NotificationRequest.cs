namespace bridaRex.AntiRansomware.Agent.Models;

/// <summary>
/// Alert sent to the user; AlertType is a plain integer code.
/// </summary>
public class NotificationRequest
{
    public int AlertType { get; set; }
    public string Message { get; set; }
}
