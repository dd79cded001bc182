using Grpc.Core;
using bridaRex.AntiRansomware.Agent.Models;
using bridaRex.AntiRansomware.Agent.Protos;
using bridaRex.Antiransomware.Infrastructure.Transport.Services.Factories;
using Serilog;

namespace bridaRex.AntiRansomware.Agent.Communication;

/// <summary>
/// Alert service client that implements an alert rpc client that consumes the notification callbacks
/// </summary>
public class AlertService:NotificationRpcRpc.NotificationRpcRpcBase
{
    private static ILogger _logger = Log.ForContext<AlertService>();
    /// <summary>
    /// The client is created on first use and then shared by all later calls. The null check is not
    /// locked, so two concurrent first calls can each create a client.
    /// </summary>
    private static NotificationRpcRpc.NotificationRpcRpcClient agentServiceClient = null;
    
    /// <summary>
    /// Send notification to agent application to inform what the agent is doing.
    /// </summary>
    /// <param name="notificationRequests">a list of notification messages</param>
    public static void SendNotification(List<NotificationRequest> notificationRequests)
    {
        // Failures are logged and never rethrown, so callers go on even when the agent application
        // cannot be reached.
        try
        {
            // The client is created inside the try block, so a failure to build it is logged like
            // any other error.
            if(agentServiceClient == null)
            {
                var factory = new NotificationRpcClientFactory(
                    bridaRex.Antiransomware.Infrastructure.Transport.ProcessName.AgentClient);
                agentServiceClient = factory.CreateClient();
            }

            // The requests are mapped one to one. An empty list still sends a request that carries
            // no items.
            var items = new Google.Protobuf.Collections.RepeatedField<NotificationItem>()
            {
                notificationRequests.Select(item => new NotificationItem()
                {
                    Message = item.Message ?? string.Empty,
                    AlertType = item.AlertType
                })
            };
            var request = new SetNotificationRequest();
            request.NotificationItems.AddRange(items);
            agentServiceClient.SendNotification(request);
        }
        catch (RpcException ex) when (ex.StatusCode == StatusCode.Unavailable)
        {
            _logger.Error(ex, "An error occurred in {MethodName}",nameof(SendNotification));
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "An error occurred in {MethodName}", nameof(SendNotification));
        }
    }
}
