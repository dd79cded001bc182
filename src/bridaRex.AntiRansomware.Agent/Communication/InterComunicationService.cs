/*
 * Forwards sync progress for one path to the agent application over gRPC. The client is created on
 * the first call and then reused from a static field that every call shares. Failures are logged
 * and never thrown, so progress reporting cannot interrupt the caller.
 */
using Grpc.Core;
using bridaRex.AntiRansomware.Agent.Models;
using bridaRex.AntiRansomware.Agent.Protos;
using bridaRex.AntiRansomware.Agent.Services.Factories;
using Serilog;

namespace bridaRex.AntiRansomware.Agent.Communication;

/// <summary>
/// Intercommunication service client that forwards the sync progress to the agent application
/// </summary>
public class InterComunicationService:IntercommunicationRpc.IntercommunicationRpcBase
{
    private static ILogger _logger = Log.ForContext<InterComunicationService>();
    private static IntercommunicationRpc.IntercommunicationRpcClient agentServiceClient = null;
    
    public static void SetProgress(ProgressRequest progressRequest, SyncStateType state)
    {
        try
        {
            if(agentServiceClient == null)
            {
                var factory = new IntercommunicationRpcClientFactory(
                    bridaRex.Antiransomware.Infrastructure.Transport.ProcessName.AgentClient);
                agentServiceClient = factory.CreateClient();
            }
        
            // The full path, the given state and the percent are copied field by field into the
            // protobuf request.
            var setProgressRequest = new Protos.SetProgressRequest()
            {
                FilePath = progressRequest.FullPath, 
                SyncState = state,
                Progress = progressRequest.Percent
            };
            agentServiceClient.SetProgress(setProgressRequest);
        }    
        catch (RpcException ex) when (ex.StatusCode == StatusCode.Unavailable)
        {
            // An unavailable agent is logged like any other error. The client is kept, so the next
            // call tries again with the same client.
            _logger.Error(ex, "An error occurred in {MethodName}",nameof(SetProgress));
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An error occurred in {MethodName}",nameof(SetProgress));
        }
    }
}
