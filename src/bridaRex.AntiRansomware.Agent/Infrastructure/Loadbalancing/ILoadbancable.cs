namespace bridaRex.AntiRansomware.Agent.Infrastructure.Loadbalancing;

/// <summary>
/// A service that a Loadbalancer can bind.
/// </summary>
public interface ILoadbancable
{
}
