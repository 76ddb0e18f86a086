// Stand-in for the MvvmCross Messenger plugin (MvvmCross.Plugin.Messenger): a hub that routes each
// published message to the subscribers of its type until their token is disposed. Written from the
// calls in 002_quadaRaCore (Publish, MvxMessage) and 003_quadaRaDroid (Subscribe, MvxSubscriptionToken).
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; }
    }

    /// <summary>Keeps a subscription alive; disposing it ends the subscription.</summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private Action _unsubscribe;

        internal MvxSubscriptionToken(Action unsubscribe)
        {
            _unsubscribe = unsubscribe;
        }

        public Guid Id { get; } = Guid.NewGuid();

        public void Dispose()
        {
            System.Threading.Interlocked.Exchange(ref _unsubscribe, null)?.Invoke();
        }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    /// <summary>Delivers on the publishing thread, to the subscribers of the message's own type.</summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, List<(Guid Id, Action<MvxMessage> Deliver)>> _subscriptions =
            new Dictionary<Type, List<(Guid, Action<MvxMessage>)>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            if (deliveryAction == null)
                throw new ArgumentNullException(nameof(deliveryAction));

            var id = Guid.Empty;
            var token = new MvxSubscriptionToken(() => Unsubscribe(typeof(TMessage), id));
            id = token.Id;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var list))
                    _subscriptions[typeof(TMessage)] = list = new List<(Guid, Action<MvxMessage>)>();
                list.Add((id, message => deliveryAction((TMessage)message)));
            }
            return token;
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            List<(Guid Id, Action<MvxMessage> Deliver)> receivers;
            lock (_subscriptions)
            {
                receivers = _subscriptions.TryGetValue(message.GetType(), out var list) ? list.ToList() : null;
            }
            receivers?.ForEach(r => r.Deliver(message));
        }

        private void Unsubscribe(Type messageType, Guid id)
        {
            lock (_subscriptions)
            {
                if (_subscriptions.TryGetValue(messageType, out var list))
                    list.RemoveAll(s => s.Id == id);
            }
        }
    }
}
