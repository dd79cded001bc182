/*
 * Carries the endpoint status flag returned when its status is set.
 */
namespace bridaRex.AntiRansomware.Agent.Models;

public class EndPointSetStatusResponse
{
    public bool EndPointStatus { get; set; }
}
