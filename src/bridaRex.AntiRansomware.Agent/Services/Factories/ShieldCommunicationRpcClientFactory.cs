/*
 * Creates gRPC clients for the shield-communication service of the process given to the
 * constructor; every CreateClient call builds its own plaintext channel to that process's
 * localhost port.
 */
using bridaRex.AntiRansomware.Agent.Protos;
using bridaRex.Antiransomware.Infrastructure.Transport;

namespace bridaRex.AntiRansomware.Agent.Services.Factories
{
    public class ShieldCommunicationRpcClientFactory
    {
        private readonly ProcessName _processName;

        public ShieldCommunicationRpcClientFactory(ProcessName processName)
        {
            _processName = processName;
        }

        public ShieldCommunicationRpc.ShieldCommunicationRpcClient CreateClient()
            => new ShieldCommunicationRpc.ShieldCommunicationRpcClient(ProcessPort.CreateChannel(_processName));
    }
}
