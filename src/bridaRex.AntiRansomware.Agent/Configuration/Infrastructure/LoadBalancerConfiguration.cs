/*
 * An empty load-balancer configuration class with no settings.
 */
namespace bridaRex.AntiRansomware.Agent.Configuration.Infrastructure;

public class LoadBalancerConfiguration
{
    
}
