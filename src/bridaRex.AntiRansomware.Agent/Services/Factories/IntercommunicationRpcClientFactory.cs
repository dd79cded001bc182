/*
 * Creates gRPC clients for the intercommunication service of the process named at construction;
 * each CreateClient call builds a new plaintext channel to that process's localhost port.
 */
using bridaRex.AntiRansomware.Agent.Protos;
using bridaRex.Antiransomware.Infrastructure.Transport;

namespace bridaRex.AntiRansomware.Agent.Services.Factories
{
    public class IntercommunicationRpcClientFactory
    {
        private readonly ProcessName _processName;

        public IntercommunicationRpcClientFactory(ProcessName processName)
        {
            _processName = processName;
        }

        public IntercommunicationRpc.IntercommunicationRpcClient CreateClient()
            => new IntercommunicationRpc.IntercommunicationRpcClient(ProcessPort.CreateChannel(_processName));
    }
}
