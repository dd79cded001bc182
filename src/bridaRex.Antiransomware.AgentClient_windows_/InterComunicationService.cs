/*
 * Handles the gRPC SetProgress call by handing the request to the static main window and always
 * returning an empty response.
 */
using Grpc.Core;
using bridaRex.AntiRansomware.Agent.Protos;
using bridaRex.AntiRansomware.Agent.Extensions;
using bridaRex.Antiransomware.AgentClient_windows;

namespace bridaRex.Antiransomware.AgentClient_windows_
{
    internal class InterComunicationService : IntercommunicationRpc.IntercommunicationRpcBase
    {
        static readonly Serilog.ILogger _logger = Serilog.Log.ForContext<InterComunicationService>();
        public override async Task<SetProgressResponse> SetProgress(SetProgressRequest request, ServerCallContext context)
        {

            // An Unavailable RpcException is dropped silently. Any other exception, including one
            // from a call that arrives before Program assigns mainWindow, is logged, and the
            // caller still gets a normal empty reply.
            try
            {
                Program.mainWindow.SetProgress(request);
            }
            catch (RpcException ex) when (ex.StatusCode == StatusCode.Unavailable)
            { }
            catch (Exception ex)
            {
                _logger.AsEventLog().Error(ex, "An error occurred in {MethodName}", nameof(SetProgress));
            }

            return new SetProgressResponse();
        }
    }
}
