/*
 * Receives notification requests over gRPC and hands them to the main window for display. Any
 * exception thrown while forwarding is logged to the event log and swallowed, so the caller always
 * receives an empty SetNotificationResponse whether or not display succeeded.
 */
using Grpc.Core;
using bridaRex.AntiRansomware.Agent.Protos;
using Serilog;
using System;
using System.Threading.Tasks;
using bridaRex.AntiRansomware.Agent.Extensions;
using bridaRex.Antiransomware.AgentClient_windows;

namespace bridaRex.Antiransomware.AgentClient.RpcServices;

public class NotificationRpcService : NotificationRpcRpc.NotificationRpcRpcBase
{
    public override async Task<SetNotificationResponse> SendNotification(SetNotificationRequest request, ServerCallContext context)
    {
        try
        {
            Program.mainWindow.SendNotification(request);
        }
        catch (RpcException e) when (e.StatusCode == StatusCode.Unavailable)
        {
            _logger.AsEventLog().Error(e, "An error occurred in {MethodName}", nameof(SendNotification));
        }
        catch (Exception e)
        {
            _logger.AsEventLog().Error(e, "An error occurred in {MethodName}", nameof(SendNotification));
        }

        // The response carries no fields, so it tells the caller nothing about success or failure.
        return new SetNotificationResponse()
        {
            
        };
    }

    private static readonly ILogger _logger = Log.ForContext<NotificationRpcService>();
}
