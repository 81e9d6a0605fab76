using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

namespace Mimedor.SoftwareFactory.SharedMessaging;

/// <summary>
/// Host side of a two-pipe link. One line of escaped XML equals one message, and subclasses receive
/// each decoded message through Dispatch.
/// </summary>
public abstract class ProcessManager
{
    /// <summary>
    /// Guards _incomingMessageHandler and _cts between Run, Stop and the Exited handler, which runs
    /// on another thread.
    /// </summary>
    private readonly Lock _lockObject = new Lock();

    // Path requirement for the application we will host

    private readonly string _filePath;
    private readonly string _workingDirectory;

    // List of arguments to pass to the application
    private readonly IEnumerable<string> _arguments;
    private readonly Dictionary<string, Type> _messageMapping;
    private AnonymousPipeServerStream _sender;
    private AnonymousPipeServerStream _receiver;
    private StreamWriter _senderWriter;
    private Process _process;
    private CancellationTokenSource _cts;
    private Thread _incomingMessageHandler;
    private bool _expectingClosure;

    /// <summary>
    /// Constructor with path to executable and arguments as parameters.
    /// </summary>
    /// <param name="filePath">Path to executable</param>
    /// <param name="arguments">Arguments to pass to executable</param>
    protected ProcessManager(string filePath, string workingDirectory, IEnumerable<string> arguments)
    {
        _workingDirectory = workingDirectory;
        // Maps each concrete IMessage type in this assembly by its short Name. Two types with the
        // same Name in different namespaces would make ToDictionary throw here.
        _messageMapping = Assembly.GetExecutingAssembly()
            .GetTypes()
            .Where(x => x.IsAssignableTo(typeof(IMessage)) && !x.IsAbstract && !x.IsInterface)
            .ToDictionary(x => x.Name, x => x);
        _filePath = filePath;
        _arguments = arguments;
    }

    protected abstract void Dispatch(IMessage message);

    /// <summary>
    /// Method which starts the process execution.
    /// </summary>
    public void Run(Action<Exception> handleError)
    {
        // Pipe names are relative to the host: _sender is host to child, _receiver is child to
        // host.
        _sender = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable);
        _receiver = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);

        var senderHandle = _sender.GetClientHandleAsString();
        var receiverHandle = _receiver.GetClientHandleAsString();
        // The child receives both handles as its last two arguments, in this order: the handle it
        // reads from, then the handle it writes to.
        var arguments = _arguments.Append(senderHandle).Append(receiverHandle);

        _process = new Process
        {
            StartInfo = new ProcessStartInfo(_filePath, string.Join(" ", arguments))
            {
                WorkingDirectory = _workingDirectory,
                UseShellExecute = false,
                CreateNoWindow = true,
            }
        };
        // Exited fires only when EnableRaisingEvents is true.
        _process.EnableRaisingEvents = true;
        _process.Exited += ClientProcess_Exited;

        // On a failed start no reader thread exists, so the failure and completion are dispatched
        // directly.
        if (!_process.Start())
        {
            Dispatch(new ErrorMessage()
            {
                Message = "An error occurred when attempting to launch the software factory process."
            });
            Dispatch(new FactoryExecutionCompletedMessage()
            {
                IsSuccessful = false
            });
            return;
        }

        // these are copies of the client handles -must- be disposed or the client win't
        // receive an EOF when the host gets disposed
        _sender.DisposeLocalCopyOfClientHandle();
        // The local copy of the client handle on the receiving side must go too. Otherwise the
        // read loop never sees end-of-stream after the child exits.
        _receiver.DisposeLocalCopyOfClientHandle();

        _senderWriter = new StreamWriter(_sender);

        // tell the child process that the comms are hooked up
        Send(new ServerConnectedMessage());

        // message reading
        lock (_lockObject)
        {
            // The read loop runs on a background thread, so it does not keep the host alive. Its
            // errors are passed to handleError only when shutdown was not expected.
            _incomingMessageHandler = new Thread(x =>
            {
                try
                {
                    DoWork((CancellationTokenSource)x);
                }
                catch (ThreadAbortException)
                {
                    // ignore
                }
                catch (Exception e)
                {
                    if (!_expectingClosure)
                        handleError(e);
                }
            })
            {
                IsBackground = true,
            };
            // _cts is assigned inside the lock, so Stop and Exited see it together with the
            // thread. DoWork takes ownership and disposes it.
            _incomingMessageHandler.Start(_cts = new CancellationTokenSource());
        }
    }

    /// <summary>
    /// Method which stops the process execution.
    /// </summary>
    public void Stop()
    {
        // Set first, so write failures in Send and read errors from the closing pipes are not
        // reported.
        _expectingClosure = true;

        Send(new ExitProcessMessage());

        lock (_lockObject)
        {
            // The IsAlive and IsCancellationRequested checks keep Cancel from running on a token
            // source that DoWork has already disposed.
            if (_incomingMessageHandler is
                {
                    IsAlive: true
                } && !_cts.IsCancellationRequested)
            {
                _cts.Cancel();
            }
        }
        _sender.Close();
        _receiver.Close();
    }

    /// <summary>
    /// EventArgs Handler for the Exited event which is fired when application exits
    /// </summary>
    /// <param name="sender">Object which fires the event</param>
    /// <param name="e">Event arguments</param>
    private void ClientProcess_Exited(object sender, EventArgs e)
    {
        // The reader first takes the lines the process wrote before it exited, so a completion it
        // sent is seen before its exit is judged.
        _incomingMessageHandler?.Join(TimeSpan.FromSeconds(5));

        // An exit after FactoryExecutionCompletedMessage, or after Stop, is expected and produces
        // no error.
        if (!_expectingClosure)
        {
            Dispatch(new ErrorMessage()
            {
                Message = "Software factory process exited unexpectedly."
            });
            Dispatch(new FactoryExecutionCompletedMessage()
            {
                IsSuccessful = false
            });
        }

        lock (_lockObject)
        {
            if (_incomingMessageHandler is
                {
                    IsAlive: true
                } && !_cts.IsCancellationRequested)
            {
                _cts.Cancel();
            }
        }
        _sender.Close();
        _receiver.Close();

        ((Process)sender).Exited -= ClientProcess_Exited;
        // Both Stop and this handler close the pipes, so either may run first.
        _process = null;
        OnProcessExited();
    }

    /// <summary>
    /// Called once the process has exited and its pipes are closed.
    /// </summary>
    protected virtual void OnProcessExited()
    {
    }

    /// <summary>
    /// Cancellation is checked only between lines; a blocked ReadLine returns only when data
    /// arrives or the pipe closes.
    /// </summary>
    private void DoWork(CancellationTokenSource cts)
    {
        using var ct = cts;

        using var streamReader = new StreamReader(_receiver);
        while (true)
        {
            if (!_receiver.IsConnected)
            {
                Console.WriteLine("Server : Stopping work on receiver pipe as _receiver.IsConnected returned false");
                break;
            }

            if (cts.IsCancellationRequested)
            {
                Console.WriteLine("Server : Stopping work on receiver pipe as CancellationTokenSource.IsCancellationRequested returned true");
                break;
            }

            var data = streamReader.ReadLine();
            // A null line means end-of-stream: the process has exited or closed its end. The
            // pipe can still report IsConnected, so the loop ends here.
            if (data == null)
            {
                break;
            }

            try
            {
                // Undoes the Regex.Escape applied in Send. A bad message is logged and skipped so
                // one bad line doesn't stop the loop.
                MessageHandler(Regex.Unescape(data));
            }
            catch (Exception e)
            {
                Console.WriteLine($"Server : Exception processing message: {data}{Environment.NewLine}{e}");
            }
        }
    }

    private void MessageHandler(string data)
    {
        var messageWrapper = SerializationHelper.DeserializeFromXml<MessageWrapper>(data);
        // A Type missing from _messageMapping throws KeyNotFoundException, which the read loop
        // logs.
        var obj = SerializationHelper.DeserializeFromXml(_messageMapping[messageWrapper.Type], messageWrapper.Message);
        if (obj is not IMessage message)
        {
            throw new Exception($"{obj.GetType().Name} does not implement {nameof(IMessage)}");
        }

        // Set before Dispatch, so a process exit triggered by the handler counts as expected.
        if (obj is FactoryExecutionCompletedMessage)
        {
            _expectingClosure = true;
        }

        Console.WriteLine("Server : dispatching " + message.GetType().Name);
        Dispatch(message);
    }

    public void HandleDynamic(ClientConnectedMessage message)
    {
        Console.WriteLine("Server : Client Connected");
    }

    public virtual void HandleDynamic(ClientErrorMessage message)
    {
        Console.WriteLine("Server : Client Error Occurred: " + message.Error);
        Console.WriteLine(message.Stacktrace);
    }

    /// <summary>
    /// Logs as "Client" because this handler serves the child side of the same protocol.
    /// </summary>
    public void HandleDynamic(ServerConnectedMessage message)
    {
        Console.WriteLine("Client : Server Connected");
        Send(new ClientConnectedMessage());
    }

    /// <summary>
    /// Quietly drops the message if the outbound pipe has gone.
    /// </summary>
    public void Send<T>(T message) where T : IMessage
    {
        if (!_sender.IsConnected)
        {
            return;
        }

        // the messages include content with embedded XML -this will throw off the receiving XmlSerializer
        var innerMessage = SerializationHelper.PrepareMessage(SerializationHelper.SerializeToXml(message));
        // performing escapes prevents the newlines getting confused,
        var data = Regex.Escape(SerializationHelper.SerializeToXml(new MessageWrapper(message.GetType().Name, innerMessage)));

        try
        {
            // Write errors are swallowed only after closure is expected; otherwise they reach the
            // caller.
            _senderWriter.WriteLine(data);
            _senderWriter.Flush();
        }
        catch when (_expectingClosure)
        {
        }
    }
}
