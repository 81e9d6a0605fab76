/*
 * Publishes factory trace messages as EventSource events at four levels under one keyword, through
 * a single shared instance.
 */
using System;
using System.Diagnostics.Tracing;
using Mimedor.Engine;

namespace Mimedor.SoftwareFactory.Tracing
{
    [EventSource(Name = "Software Factory", Guid = "288D24CD-524A-4A0F-899D-1D419C985731")]
    public class FactoryEventSource : EventSource, ITracing
    {
        /// <summary>
        /// The constructor is private, so this is the only instance and all callers write to the
        /// same source.
        /// </summary>
        public static FactoryEventSource Log { get; } = new FactoryEventSource();

        private FactoryEventSource() : base() { }

        public class Keywords
        {
            public const EventKeywords General = (EventKeywords)1;
        }

        /// <summary>
        /// Each event id in the attribute must match the id passed to WriteEvent in its method.
        /// </summary>
        [Event(1, Message = "Exception: {0}", Level = EventLevel.Error, Keywords = Keywords.General)]
        public void Failure(string message)
        {
            if (IsEnabled())
                WriteEvent(1, message);
        }

        /// <summary>
        /// NonEvent keeps this overload from being treated as an event. It logs only the innermost
        /// exception's message, so outer messages and stack traces are not recorded.
        /// </summary>
        [NonEvent]
        public void Failure(Exception exception)
        {
            if (IsEnabled())
                Failure(exception.GetBaseException().Message);
        }

        [Event(2, Message = "Warning: {0}", Level = EventLevel.Warning, Keywords = Keywords.General)]
        public void Warning(string message)
        {
            if (IsEnabled())
                WriteEvent(2, message);
        }

        [Event(3, Message = "Information: {0}", Level = EventLevel.Informational, Keywords = Keywords.General)]
        public void Info(string message)
        {
            if (IsEnabled())
                WriteEvent(3, message);
        }

        [Event(4, Message = "Debug: {0}", Level = EventLevel.Verbose, Keywords = Keywords.General)]
        public void Debug(string message)
        {
            if (IsEnabled())
                WriteEvent(4, message);
        }
    }
}
