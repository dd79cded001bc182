/*
 * Maps each process name to a fixed localhost gRPC port and opens plaintext channels to it.
 */
namespace bridaRex.Antiransomware.Infrastructure.Transport
{
    /// <summary>
    /// The localhost port each cooperating process serves gRPC on.
    /// </summary>
    public static class ProcessPort
    {
        /// <summary>
        /// Any process name other than these three throws ArgumentOutOfRangeException.
        /// </summary>
        public static int Of(ProcessName processName) => processName switch
        {
            ProcessName.AgentService => 58378,
            ProcessName.AgentClient => 58379,
            ProcessName.SigmaEngine => 58380,
            _ => throw new System.ArgumentOutOfRangeException(nameof(processName))
        };

        /// <summary>
        /// Insecure credentials mean the channel uses no TLS.
        /// </summary>
        public static Grpc.Core.Channel CreateChannel(ProcessName processName)
            => new Grpc.Core.Channel("localhost", Of(processName), Grpc.Core.ChannelCredentials.Insecure);
    }
}
