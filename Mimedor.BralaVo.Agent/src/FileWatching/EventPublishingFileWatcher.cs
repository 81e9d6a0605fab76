/*
 * Extends the base file watcher so that a reported change is published as an IPC event through the
 * event aggregator, with a switch to turn publishing off. In the RaiseChange override, a change
 * that arrives while disabled is only logged and dropped, not queued for later. The explicit
 * interface methods pass subscribe and unsubscribe calls straight to the base watcher for callers
 * that hold the interface.
 */
using System;
using Mimedor.BralaVo.Agent.Events;
using Mimedor.BralaVo.Agent.NodeIpcProxies;

namespace Mimedor.BralaVo.Agent.FileWatching;

public class EventPublishingFileWatcher : Services.FileWatching.FileWatcher, IEventPublishingFileWatcher
{
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// Starts enabled, so changes are published until Disable is called.
    /// </summary>
    private bool _isEnabled = true;

    public EventPublishingFileWatcher(IEventAggregator eventAggregator)
    {
        _eventAggregator = eventAggregator;
    }

    protected override void RaiseChange(string subscriptionName, string filePath, Services.FileWatching.FileWatchSubscription subscription)
    {
        if(!_isEnabled) 
        {
            Console.WriteLine($"File changes ignored for {subscriptionName}");
            return;
        }
        Console.WriteLine($"Raising FileChangeOutputMessage [{subscriptionName}]: {DateTime.Now}");
        _eventAggregator.Publish(new FileChangeOutputMessage(subscriptionName, filePath));
    }

    public void Disable()
    {
        _isEnabled = false;
        Console.WriteLine("FileWatcher disabled.");
    }

    public void Enable()
    {
        _isEnabled = true;
        Console.WriteLine("FileWatcher enabled.");
    }
    
    bool IEventPublishingFileWatcher.Subscribe(Services.FileWatching.FileWatchSubscription subscription)
    {
        return base.Subscribe(subscription);
    }
    
    Services.FileWatching.FileWatchSubscription? IEventPublishingFileWatcher.Unsubscribe(string subscriptionName)
    {
        return base.Unsubscribe(subscriptionName);
    }
    
    Services.FileWatching.FileWatchSubscription[] IEventPublishingFileWatcher.UnsubscribeAll()
    {
        return base.UnsubscribeAll();
    }
    
    /// <summary>
    /// The event payload: Name carries the subscription name and FileName carries the changed path.
    /// ContextId is left unset here.
    /// </summary>
    private class FileChangeOutputMessage : IIpcEvent
    {
        public FileChangeOutputMessage(string subscriptionName, string fileName)
        {
            Name = subscriptionName;
            FileName = fileName;
        }

        public string Name { get; set; }
        public string FileName { get; set; }
        public string ContextId { get; set; }
    }
}
