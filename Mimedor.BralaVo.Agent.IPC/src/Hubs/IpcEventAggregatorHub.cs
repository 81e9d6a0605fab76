/*
 * Defines the SignalR hub for aggregator events. Clients join or leave groups named by a context
 * id, and the controller's aggregator callback calls Receive on one group or on all clients.
 */
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Events;
using Microsoft.AspNetCore.SignalR;

namespace Mimedor.BralaVo.Agent.IPC.Hubs;

public interface IIpcEventAggregatorHub
{
    /// <summary>
    /// Client-side method invoked with each forwarded event.
    /// </summary>
    Task Receive(string eventIdentifier, IIpcEvent payload);
}

public class IpcEventAggregatorHub : Hub<IIpcEventAggregatorHub>
{
    public override Task OnConnectedAsync()
    {
        return base.OnConnectedAsync();
    }

    /// <summary>
    /// A connection may join several context groups; each one receives events sent to that group.
    /// </summary>
    public async Task SubscribeToContextId(string contextId)
    {
        await Groups.AddToGroupAsync(Context.ConnectionId, contextId);
    }
    
    public async Task UnsubscribeFromContextId(string contextId)
    {
        await Groups.RemoveFromGroupAsync(Context.ConnectionId, contextId);
    }
}
