/*
 * Child-process end of a line-based messaging link with a parent process over two anonymous pipes.
 * Outgoing messages are serialized to XML, wrapped with their type name and escaped onto one line.
 * They are then queued on a channel that a single long-running consumer writes in order. A reader
 * task unescapes each incoming line and either wakes a SendAndWait caller waiting for that
 * response type or runs the handlers registered by Subscribe. A watchdog and the reader both end
 * the process when the parent disappears or the pipe disconnects.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Mimedor.Engine;
using Mimedor.SoftwareFactory.SharedMessaging;
using Log = Mimedor.Utils.Logging.Log;

namespace Mimedor.SoftwareFactory
{
    public class MessagingClient : ITracing, IMessagingClient, IDisposable
    {
        private readonly int _parentProcessId;
        private readonly AnonymousPipeClientStream _receiver;
        private readonly StreamWriter _senderWriter;
        private readonly Dictionary<string, Type> _messageMapping;
        /// <summary>
        /// Single slot shared between the reader thread and whichever SendAndWait caller is woken.
        /// </summary>
        object _response;
        /// <summary>
        /// One pending waiter per response type; a second concurrent SendAndWait for the same type
        /// throws from Add.
        /// </summary>
        readonly Dictionary<Type, AutoResetEvent> _waitForResponses = new();
        private readonly Channel<Action> _channel = Channel.CreateUnbounded<Action>();
        private readonly Stopwatch _stopwatch = new();
        private readonly ConcurrentDictionary<Type, ConcurrentBag<Action<object>>> _handlersByType = new();

        public MessagingClient(string hostSenderId, string hostReceiveId, int parentProcessId)
        {
            _parentProcessId = parentProcessId;
            // Keyed by simple type name, the same name Send writes into the wrapper; ToDictionary
            // throws at construction if two message types share a name.
            _messageMapping = typeof(IMessage).Assembly.GetTypes()
                .Where(x => x.IsAssignableTo(typeof(IMessage)) && !x.IsAbstract && !x.IsInterface)
                .ToDictionary(x => x.Name, x => x);

            _receiver = new AnonymousPipeClientStream(PipeDirection.In, hostSenderId);
            
            _senderWriter = new StreamWriter(new AnonymousPipeClientStream(PipeDirection.Out, hostReceiveId));

            // Handlers are registered before the reader starts, so an early exit or connect
            // message already has a subscriber.
            Subscribe<ExitProcessMessage>(_ => Environment.Exit(0));
            Subscribe<ServerConnectedMessage>(_ => Send(new ClientConnectedMessage()));
            Task.Factory.StartNew(WatchDog, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(DoWork, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(MessageConsumer, TaskCreationOptions.LongRunning);
        }

        void WatchDog()
        {
            while (true)
            {
                // Polls every 500 ms; the parent counts as gone once no running process has its
                // id.
                if (Process.GetProcesses().All(x => x.Id != _parentProcessId) )
                {
                    Console.WriteLine($"Parent process with id {_parentProcessId} terminated, terminating software factory process.");
                    Environment.Exit(0);
                }
                Thread.Sleep(500);
            }
        }
        
        void DoWork()
        {
            using var streamReader = new StreamReader(_receiver);
            while (_receiver.IsConnected)
            {
                var line = streamReader.ReadLine();
                if (line is not null)
                {
                    // Reverses the escaping that keeps each message on one line, restoring line
                    // breaks inside the XML.
                    MessageHandler(Regex.Unescape(line));
                }
            }

            Console.WriteLine("Client : Receiver is not connected");
            Environment.Exit(0);
        }

        void MessageHandler(string data)
        {
            try
            {
                var messageWrapper = SerializationHelper.DeserializeFromXml<MessageWrapper>(data);
                var type = _messageMapping[messageWrapper.Type];
                var message = SerializationHelper.DeserializeFromXml(type, messageWrapper.Message);
                if (message is not IMessage)
                {
                    throw new Exception(type.Name + " does not implement IMessage");
                }
                lock (_waitForResponses)
                {
                    // Checked under the lock before subscribers: a message whose exact type
                    // matches a waiter goes only to that waiter. The entry is removed, so the next
                    // message of that type goes to subscribers.
                    if (_waitForResponses.Remove(message.GetType(), out var autoResetEvent))
                    {
                        _response = message;
                        autoResetEvent.Set();
                        return;
                    }
                }
                if (!_handlersByType.TryGetValue(type, out var subscriptions) || subscriptions.IsEmpty)
                {
                    throw new Exception($"No handlers for {type}");
                }
                foreach (var subscription in subscriptions)
                {
                    subscription.Invoke(message);
                }
            }
            catch (Exception e)
            {
                // Unknown type names, deserialization errors, missing handlers and handler
                // exceptions are all reported back to the host rather than stopping the read loop.
                Send(new ClientErrorMessage(e.Message, e.StackTrace));
            }
        }        

        public void Send(object message)
        {
            _channel.Writer.TryWrite(() =>
            {
                // Start and Stop accumulate, so the stopwatch totals the time spent writing across
                // all sends.
                _stopwatch.Start();
                var preparedXml = SerializationHelper.PrepareMessage(SerializationHelper.SerializeToXml(message));
                var messageWrapper = new MessageWrapper(message.GetType().Name, preparedXml);
                // Regex.Escape turns line breaks into escape sequences, so the whole message fits
                // on the single line the receiver reads.
                var xml = Regex.Escape(SerializationHelper.SerializeToXml(messageWrapper));
                _senderWriter.WriteLine(xml);
                _senderWriter.Flush();
                _stopwatch.Stop();
            });
        }

        private async Task MessageConsumer()
        {
            while (true)
            {
                while (_channel.Reader.TryRead(out var message))
                {
                    try
                    {
                        message.Invoke();
                    }
                    catch (Exception e)
                    {
                        // A failing write is printed and the loop carries on with the next queued
                        // send.
                        Console.WriteLine(e);
                    }
                }
                // Waits for more items once the queue is drained; the loop ends only when the
                // channel is completed.
                if (await _channel.Reader.WaitToReadAsync())
                {
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Sends a request through the <see cref="MessagingClient"/> and waits for a response, 
        /// returning the response when it arrives via a different message.
        /// </summary>
        public TResponse SendAndWait<TResponse>(IRequestMessage<TResponse> message) where TResponse : class
        {
            var autoResetEvent = new AutoResetEvent(false);
            lock (_waitForResponses)
            {
                // Registered before sending, so a reply that arrives immediately still finds its
                // waiter.
                _waitForResponses.Add(typeof(TResponse), autoResetEvent);
            }
            Send(message);
            autoResetEvent.WaitOne();
            // After CancelWait the caller also wakes here and receives whatever the slot holds,
            // which is null unless a response was stored.
            var response = _response;
            _response = null;
            return (TResponse)response;
        }
        
        public Action Subscribe<TMessage>(Action<TMessage> handle) where TMessage : IMessage
        {
            // A fresh wrapper per call, so the same handler subscribed twice gives two entries,
            // each removed only by its own returned delegate.
            var action = new Action<object>(@object => handle((TMessage)@object));
            lock (_handlersByType)
            {
                var subscriptions = _handlersByType.GetOrAdd(typeof(TMessage), static _ => new ConcurrentBag<Action<object>>());
                subscriptions.Add(action);
            }
            // The returned delegate removes the handler this call added.
            return () =>
            {
                lock (_handlersByType)
                {
                    if (_handlersByType.TryGetValue(typeof(TMessage), out var current))
                    {
                        // The bag is replaced by a filtered copy, since ConcurrentBag cannot
                        // remove a specific item; entries are compared by reference to this call's
                        // wrapper.
                        _handlersByType[typeof(TMessage)] = new ConcurrentBag<Action<object>>(current.Where(x => !ReferenceEquals(x, action)));
                    }
                }
            };
        }

        public void CancelWait()
        {
            lock (_waitForResponses)
            {
                foreach (var value in _waitForResponses.Values)
                {
                    // Wakes every pending SendAndWait caller without a response.
                    value.Set();
                }
                _waitForResponses.Clear();
            }
        }

        public void UnsubscribeAll()
        {
            lock (_handlersByType)
            {
                _handlersByType.Clear();
            }
        }

        public void Debug(string message)
        {
            Send(new DebugMessage { Message = message });
        }

        public void Failure(Exception exception)
        {
            try
            {
                // Expected exceptions send only the innermost message; others send the full
                // ToString with stack trace.
                Send(exception is ExpectedException 
                    ? new ErrorMessage { Message = exception.GetBaseException().Message }
                    : new ErrorMessage{Message = exception.ToString()});
            }
            catch (Exception e)
            {
                // Reached if building the message itself throws; the fallback still lists each
                // message along the inner-exception chain.
                Send(new ErrorMessage { Message = $@"Failed to resolve stacktrace for exception that was thrown.
    This is likely due to a missing dll dependency in your module.
    Contact support@software-vendor.example if unsure how to resolve this issue.

    Original exception messages: {GetExceptionMessages(exception)}

    Reason for this error:
{e}" });
            }
        }

        private static string GetExceptionMessages(Exception e)
        {
            // E.g. an exception "A" with inner "B" gives "\n        -> A\n        -> B".
            var exception = e;
            var result = "";
            while (exception is not null)
            {
                result += "\n        -> " + exception.Message;
                exception = exception.InnerException;
            }
            return result;
        }

        public void Failure(string exceptionMessage)
        {
            Send(new ErrorMessage { Message = exceptionMessage});
        }

        public void Info(string message)
        {
            Send(new InformationMessage { Message = message});
        }

        public void Warning(string message)
        {
            Console.WriteLine(message);
            Send(new WarningMessage { Message = message });
        }

        public void Dispose()
        {
            // Waits until the consumer, which takes the queue in order, has written every message
            // queued before this one. The client can still send afterwards.
            using var written = new ManualResetEventSlim();
            _channel.Writer.TryWrite(() => written.Set());
            written.Wait();
            GC.SuppressFinalize(this);
        }
    }
}
