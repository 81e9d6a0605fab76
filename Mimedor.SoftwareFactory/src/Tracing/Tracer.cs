/*
 * Exposes the shared FactoryEventSource through an ITracing instance, so it can be passed where an
 * ITracing object is expected. Every Tracer writes to that one source.
 */
using Mimedor.Engine;

namespace Mimedor.SoftwareFactory.Tracing
{
    public class Tracer : ITracing
    {
        public void Debug(string message)
        {
            FactoryEventSource.Log.Debug(message);
        }

        public void Failure(System.Exception exception)
        {
            FactoryEventSource.Log.Failure(exception);
        }

        public void Failure(string exceptionMessage)
        {
            FactoryEventSource.Log.Failure(exceptionMessage);
        }

        public void Info(string message)
        {
            FactoryEventSource.Log.Info(message);
        }

        public void Warning(string message)
        {
            FactoryEventSource.Log.Warning(message);
        }
    }
}
