/*
 * Creates gRPC clients for the sigma-engine communication service, always aimed at the SigmaEngine
 * process's localhost port over a new plaintext channel.
 */
using bridaRex.AntiRansomware.Agent.Protos;
using bridaRex.Antiransomware.Infrastructure.Transport;

namespace bridaRex.AntiRansomware.Agent.Services.Factories
{
    public class SigmaEngineCommunicationRpcClientFactory
    {
        public SigmaEngineCommunicationRpc.SigmaEngineCommunicationRpcClient CreateClient()
            => new SigmaEngineCommunicationRpc.SigmaEngineCommunicationRpcClient(ProcessPort.CreateChannel(ProcessName.SigmaEngine));
    }
}
