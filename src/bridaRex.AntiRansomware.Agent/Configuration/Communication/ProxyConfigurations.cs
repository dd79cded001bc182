/*
 * Declares an empty class in the communication configuration namespace; it holds no settings.
 */
namespace bridaRex.AntiRansomware.Agent.Configuration.Communication;
public class ProxyConfigurations
{
    
}
