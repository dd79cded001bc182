/*
 * Answers gRPC unshield-confirmation requests by asking the main window and returning its
 * ShieldResponse. If that call throws, the caller gets an empty ShieldResponse instead.
 */
using Grpc.Core;
using bridaRex.AntiRansomware.Agent.Protos;
using Serilog;
using System;
using System.Threading.Tasks;
using bridaRex.AntiRansomware.Agent.Extensions;
using bridaRex.Antiransomware.AgentClient_windows;

namespace bridaRex.Antiransomware.AgentClient.RpcServices;

public class UnshieldConfirmationRpcService : ShieldCommunicationRpc.ShieldCommunicationRpcBase
{
    public override async Task<ShieldResponse> UnshieldConfirmation(ShieldRequest request, ServerCallContext context)
    {
        try
        {
            // The main window call runs synchronously; Task.FromResult only wraps its result to
            // fit the async signature.
            return await Task.FromResult(Program.mainWindow.UnshieldConfirmation(request));
        }
        catch (RpcException e) when (e.StatusCode == StatusCode.Unavailable)
        {
           
        }
        catch (Exception e)
        {
            _logger.AsEventLog().Error(e, "An error occurred in {MethodName}", nameof(UnshieldConfirmation));
        }

        return new ShieldResponse()
        {
            
        };
    }

    private static readonly ILogger _logger = Log.ForContext<UnshieldConfirmationRpcService>();
}
