using System.Collections.Concurrent;
using bridaRex.AntiRansomware.Agent.Protos;
using Grpc.Core;

namespace AgentTests;

/// <summary>
/// The tray client's gRPC services on its port, recording what the agent sends and answering the
/// unshield confirmation as <see cref="Confirm"/> says.
/// </summary>
public sealed class FakeClient : IDisposable
{
    /// <summary>
    /// gRPC handlers enqueue on server threads while tests read, and nothing is ever dequeued.
    /// Tests therefore note Count first and Skip past it.
    /// </summary>
    public readonly ConcurrentQueue<SetProgressRequest> Progress = new();
    public readonly ConcurrentQueue<NotificationItem> Notifications = new();
    /// <summary>
    /// Read on every confirmation call. Tests that unshield set it themselves, because the fixture
    /// is shared.
    /// </summary>
    public bool Confirm;
    private readonly Server _server;

    public FakeClient()
    {
        _server = new Server
        {
            Services =
            {
                IntercommunicationRpc.BindService(new ProgressService(this)),
                NotificationRpcRpc.BindService(new NotificationService(this)),
                ShieldCommunicationRpc.BindService(new ConfirmationService(this))
            },
            Ports = { new ServerPort("localhost", 58379, ServerCredentials.Insecure) }
        };
        _server.Start();
    }

    /// <summary>
    /// ShutdownAsync finishes once no calls are in progress. Wait blocks until then.
    /// </summary>
    public void Dispose() => _server.ShutdownAsync().Wait();

    private class ProgressService(FakeClient client) : IntercommunicationRpc.IntercommunicationRpcBase
    {
        public override Task<SetProgressResponse> SetProgress(SetProgressRequest request, ServerCallContext context)
        {
            client.Progress.Enqueue(request);
            return Task.FromResult(new SetProgressResponse());
        }
    }

    private class NotificationService(FakeClient client) : NotificationRpcRpc.NotificationRpcRpcBase
    {
        public override Task<SetNotificationResponse> SendNotification(SetNotificationRequest request, ServerCallContext context)
        {
            // One request can carry several items. Each is queued on its own, so tests can match
            // items one by one.
            foreach (var item in request.NotificationItems)
                client.Notifications.Enqueue(item);
            return Task.FromResult(new SetNotificationResponse());
        }
    }

    private class ConfirmationService(FakeClient client) : ShieldCommunicationRpc.ShieldCommunicationRpcBase
    {
        public override Task<ShieldResponse> UnshieldConfirmation(ShieldRequest request, ServerCallContext context)
            => Task.FromResult(new ShieldResponse { Success = client.Confirm });
    }
}
