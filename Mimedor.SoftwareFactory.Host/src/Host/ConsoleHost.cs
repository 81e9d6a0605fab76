/*
 * Stands in for a messaging client when running at a console: sent messages are printed, requests
 * get null back, and subscriptions never deliver anything.
 */
using System;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.SoftwareFactory.Host
{
    internal class ConsoleHost : IMessagingClient
    {
        /// <summary>
        /// Prints the request and returns null at once, so callers must cope with having no reply.
        /// </summary>
        public TResponse SendAndWait<TResponse>(IRequestMessage<TResponse> message) where TResponse : class
        {
            Console.WriteLine(message + " (IM A CONSOLE I CANT WAIT)");
            return null;
        }

        public void Send(object message) => Console.WriteLine(message);

        public Action Subscribe<TMessage>(Action<TMessage> handle) where TMessage : IMessage
        {
            // No handler is stored, so the returned unsubscribe action has nothing to undo.
            return () => { };
        }

        public void CancelWait()
        {

        }

        public void UnsubscribeAll()
        {
        }

        public void Dispose()
        {
        }
    }
}
