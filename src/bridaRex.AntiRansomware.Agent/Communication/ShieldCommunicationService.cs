using Grpc.Core;
using bridaRex.AntiRansomware.Agent.Protos;
using bridaRex.AntiRansomware.Agent.Services.Factories;
using bridaRex.AntiRansomware.Agent.Shield;
using Serilog;
using Serilog.Events;
using ShieldRequest = bridaRex.AntiRansomware.Agent.Protos.ShieldRequest;
using ShieldResponse = bridaRex.AntiRansomware.Agent.Protos.ShieldResponse;

namespace bridaRex.AntiRansomware.Agent.Communication;

/// <summary>
/// Implementation of <see cref="ShieldCommunicationRpc.ShieldCommunicationRpcBase"/> to implement client for comunication of Alert <br />
/// Client -> Service
/// </summary>
public class ShieldCommunicationService:ShieldCommunicationRpc.ShieldCommunicationRpcBase
{
    private static ILogger _logger = Log.ForContext<ShieldCommunicationService>();
    private static ShieldCommunicationRpc.ShieldCommunicationRpcClient agentServiceClient = null;
    
    /// <summary>
    /// Implementation of shield a file or folder
    /// </summary>
    /// <param name="request"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    public override Task<ShieldResponse> Shield(ShieldRequest request, ServerCallContext context)
    {
        // The response always reports success and the Shielded state, without checking what Shield
        // did.
        _logger.Information("Shield Path: {Path}",request.Path);

        ShieldService.Shield(request.Path);
        return Task.FromResult(new ShieldResponse()
        {
            Success = true,
            State = ShieldResponse.Types.ShieldState.Shielded,
            Error = null
        });
    }
    
    /// <summary>
    /// Implementation of shield UnShield file or folder
    /// </summary>
    /// <param name="request"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    public override Task<ShieldResponse> Unshield(ShieldRequest request, ServerCallContext context)
    {
        _logger.Information("Unshield Path: {Path}",request.Path);

        // The client is created lazily for the confirmation call back to the agent application,
        // and the null check is not locked.
        if(agentServiceClient == null)
        {
            var factory = new ShieldCommunicationRpcClientFactory(
                bridaRex.Antiransomware.Infrastructure.Transport.ProcessName.AgentClient);
            agentServiceClient = factory.CreateClient();
        }

        // This is a blocking call that waits until the agent application answers the confirmation.
        var response = agentServiceClient.UnshieldConfirmation(new Protos.ShieldRequest()
        {
            ActionType = Protos.ShieldRequest.Types.ShieldActionType.Unshield,
            Path = request.Path
        });

        // The item is unshielded only if the confirmation succeeds, and the response says which.
        if (response.Success)
        {
            ShieldService.Unshield(request.Path);
        }
        
        return Task.FromResult(new ShieldResponse()
        {
            Success = response.Success,
            State = response.Success ? ShieldResponse.Types.ShieldState.Unshielded : ShieldResponse.Types.ShieldState.Shielded,
            Error = null
        });
    }
    
    /// <summary>
    /// Toggle the shield state of that path
    /// </summary>
    /// <param name="request"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    public override async Task<ShieldResponse> ToggleShield(ShieldRequest request, ServerCallContext context)
    {
        var file = await Infrastructure.Data.DbManager.GetItemByPath(request.Path);
        // A path with no database entry is shielded, and a path that already has one is
        // unshielded.
        request.ActionType = file == null ? ShieldRequest.Types.ShieldActionType.Shield : ShieldRequest.Types.ShieldActionType.Unshield;
        return await ShieldByActionType(request, context);
    }

    /// <summary>
    /// Toggle Shield by action type
    /// </summary>
    /// <param name="request"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    public override Task<ShieldResponse> ShieldByActionType(ShieldRequest request, ServerCallContext context)
    {
        // Toggle goes through ToggleShield, which replaces the action with Shield or Unshield, so
        // this does not recurse again.
        return request.ActionType switch
        {
            Protos.ShieldRequest.Types.ShieldActionType.Shield => Shield(request, context),
            Protos.ShieldRequest.Types.ShieldActionType.Unshield  => Unshield(request, context),
            Protos.ShieldRequest.Types.ShieldActionType.Toggle => ToggleShield(request, context),
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
