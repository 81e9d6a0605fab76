/*
 * Serves the HTTP side of a local IPC bridge. Posted event batches go into the process-wide
 * bridging event aggregator, and invoke requests create a named type from the agent assembly and
 * run it. The first controller instance connects the aggregator's outgoing events to the SignalR
 * hub and installs a console tracer. A static flag with double-checked locking makes that setup
 * happen once per process, however many controllers are created.
 */
using System;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Events;
using Mimedor.BralaVo.Agent.IPC.Hubs;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.BralaVo.Agent.Services;
using Mimedor.BralaVo.Agent.Unity;
using Mimedor.BralaVo.Agent.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Unity;
using Mimedor.Utils;

namespace Mimedor.BralaVo.Agent.IPC.Controllers;

[Route("api/[controller]")]
[ApiController]
public class IpcController : ControllerBase
{
    private static readonly object IpcEventAggregatorInitializationLockObject = new();
    private static bool _ipcEventAggregatorInitialized;

    public IpcController(IHubContext<IpcEventAggregatorHub,IIpcEventAggregatorHub> hubContext)
    {
        // Fast path without the lock; once setup has finished, later controllers skip it entirely.
        if (_ipcEventAggregatorInitialized)
        {
            return;
        }

        lock (IpcEventAggregatorInitializationLockObject)
        {
            // Checked again inside the lock because another request may have finished setup while
            // this one waited.
            if (_ipcEventAggregatorInitialized)
            {
                return;
            }

            IpcBridgingEventAggregator
                .EnsureInitialized(async (eventIdentifier,
                    payload) =>
                {
                    // A null, empty or whitespace ContextId broadcasts to every connection;
                    // otherwise only connections subscribed to that context id get the event.
                    var target = string.IsNullOrWhiteSpace(payload.ContextId)
                        ? hubContext.Clients.All
                        : hubContext.Clients.Group(payload.ContextId);
                    
                    await target.Receive(eventIdentifier,
                        payload);
                });
            // Set only after EnsureInitialized returns, so if it throws, the next controller
            // construction tries again.
            _ipcEventAggregatorInitialized = true;
            
            Mimedor.Utils.Logging.Log.SetTracing(new ConsoleMessagingTracer(IpcBridgingEventAggregator.Instance));
        }
    }

    [HttpPost]
    [Route("event-aggregator/receive")]
    public async Task Receive(EventItem[] events)
    {
        // Resolved from the Unity container, not from ASP.NET Core dependency injection.
        var eventAggregator = UnityConfig.GetConfiguredContainer()
            .Resolve<IpcBridgingEventAggregator>();

        // Events are forwarded one at a time in array order, each awaited before the next starts.
        foreach (var @event in events)
        {
            await eventAggregator.Receive(@event.identifier,
                @event.payload);
        }
    }

    [HttpPost]
    [Route("invoke")]
    public async Task<ActionResult> Invoke([FromBody] InvokeMethodBody methodBody,
        CancellationToken cancellationToken)
    {
        try
        {
            // The type name is qualified with the agent assembly, so "A.B" becomes "A.B,
            // Mimedor.BralaVo.Agent". The type needs a parameterless constructor and must
            // implement IInvokable.
            IInvokable instance = (IInvokable)Activator.CreateInstance(Type.GetType($"{methodBody.typeName}, Mimedor.BralaVo.Agent"))!;

            var result = await instance.Invoke(methodBody, cancellationToken);
            return Ok(result);
        }
        catch (SerializableException e)
        {
            // Only SerializableException becomes a 500 with message and stack trace; any other
            // exception leaves this action unhandled.
            return StatusCode(StatusCodes.Status500InternalServerError,
                new { message = e.Message, stackTrace = e.StackTrace });
        }
    }

    /// <summary>
    /// The whole body goes to the invoked instance, which interprets the headers, method name and
    /// string parameters.
    /// </summary>
    public record InvokeMethodBody(
        Header[] headers,
        string typeName,
        string methodName,
        string[] methodParameters);

    public record EventItem(string identifier, string payload);
    
    public record Header(string name, string value);
}
