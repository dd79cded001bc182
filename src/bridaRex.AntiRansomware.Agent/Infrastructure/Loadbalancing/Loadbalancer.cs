/*
 * Declares a load balancer built from a configuration, with methods to bind a service, start and
 * stop; the constructor and all three methods have empty bodies, so calls have no effect.
 */
using bridaRex.AntiRansomware.Agent.Configuration.Infrastructure;

namespace bridaRex.AntiRansomware.Agent.Infrastructure.Loadbalancing;
public class Loadbalancer
{
    public Loadbalancer(LoadBalancerConfiguration configs)
    {
    }
    public void Bind(ILoadbancable service)
    { }

    internal void Start(CancellationToken stoppingToken)
    {
    }

    internal void Stop()
    {
    }
}
