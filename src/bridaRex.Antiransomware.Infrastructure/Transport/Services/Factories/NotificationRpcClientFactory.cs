/*
 * Creates notification gRPC clients for the process chosen at construction, each over a new
 * plaintext channel to that process's localhost port.
 */
using bridaRex.AntiRansomware.Agent.Protos;

namespace bridaRex.Antiransomware.Infrastructure.Transport.Services.Factories
{
    public class NotificationRpcClientFactory
    {
        private readonly ProcessName _processName;

        public NotificationRpcClientFactory(ProcessName processName)
        {
            _processName = processName;
        }

        public NotificationRpcRpc.NotificationRpcRpcClient CreateClient()
            => new NotificationRpcRpc.NotificationRpcRpcClient(ProcessPort.CreateChannel(_processName));
    }
}
