/*
 * Disposable messaging client offering a plain send and a send that waits for a typed response.
 * Waiting can be cancelled, typed subscriptions each return an Action, and all subscriptions can
 * be dropped at once.
 */
using System;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.SoftwareFactory
{
    public interface IMessagingClient : IDisposable
    {
        void Send(object message);

        TResponse SendAndWait<TResponse>(IRequestMessage<TResponse> message)
            where TResponse : class;

        Action Subscribe<TMessage>(Action<TMessage> handle)
            where TMessage : IMessage;

        void CancelWait();

        void UnsubscribeAll();
    }
}
