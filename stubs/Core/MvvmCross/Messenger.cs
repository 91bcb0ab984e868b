// Replaces MvvmCross.Plugin.Messenger: publish/subscribe by message type. A subscription lives while
// its token does (weak reference, the default) or until unsubscribed (strong reference).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action _disposeMe;
        // Keeps a weakly held delivery action alive for as long as the token lives.
        private readonly object _dependent;

        public MvxSubscriptionToken(Guid id, Action disposeMe, object dependent)
        {
            Id = id;
            _disposeMe = disposeMe;
            _dependent = dependent;
        }

        public Guid Id { get; }

        public void Dispose() => _disposeMe();
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage;

        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage;

        MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage;

        void Unsubscribe<TMessage>(MvxSubscriptionToken mvxSubscriptionId) where TMessage : MvxMessage;

        bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage;

        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;

        void Publish(MvxMessage message);
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private enum Delivery
        {
            Inline,
            MainThread,
            ThreadPool
        }

        private class Subscription
        {
            public Guid Id;
            public Delivery Delivery;
            public Action<object> Strong;
            public WeakReference<Action<object>> Weak;

            public Action<object> Action
            {
                get
                {
                    if (Strong != null)
                        return Strong;
                    return Weak.TryGetTarget(out var action) ? action : null;
                }
            }
        }

        private readonly Dictionary<Type, Dictionary<Guid, Subscription>> _subscriptions = new Dictionary<Type, Dictionary<Guid, Subscription>>();

        /// <summary>
        /// The tag argument is ignored here and in the two subscribe methods below, unlike
        /// MvvmCross, which keeps the tag with the subscription for its tag-based counts and
        /// purges.
        /// </summary>
        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage
            => Add(deliveryAction, reference, Delivery.Inline);

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage
            => Add(deliveryAction, reference, Delivery.MainThread);

        public MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage
            => Add(deliveryAction, reference, Delivery.ThreadPool);

        public void Unsubscribe<TMessage>(MvxSubscriptionToken mvxSubscriptionId) where TMessage : MvxMessage
            => Remove(typeof(TMessage), mvxSubscriptionId.Id);

        public bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage
        {
            lock (_subscriptions)
                return _subscriptions.TryGetValue(typeof(TMessage), out var forType) && forType.Values.Any(s => s.Action != null);
        }

        /// <summary>
        /// This stub always routes by the message's runtime type, unlike MvvmCross, which delivers
        /// to subscribers of TMessage itself and falls back to the runtime type only when TMessage
        /// is MvxMessage.
        /// </summary>
        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage => Publish((MvxMessage)message);

        /// <summary>Delivers to the subscribers of the message's own type.</summary>
        public void Publish(MvxMessage message)
        {
            List<Subscription> subscriptions;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(message.GetType(), out var forType))
                    return;
                foreach (var dead in forType.Values.Where(s => s.Action == null).Select(s => s.Id).ToList())
                    forType.Remove(dead);
                subscriptions = forType.Values.ToList();
            }

            foreach (var subscription in subscriptions)
            {
                var action = subscription.Action;
                if (action == null)
                    continue;
                switch (subscription.Delivery)
                {
                    case Delivery.MainThread:
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => action(message));
                        break;
                    case Delivery.ThreadPool:
                        Task.Run(() => action(message));
                        break;
                    default:
                        action(message);
                        break;
                }
            }
        }

        private MvxSubscriptionToken Add<TMessage>(Action<TMessage> deliveryAction, MvxReference reference, Delivery delivery)
        {
            Action<object> action = message => deliveryAction((TMessage)message);
            var subscription = new Subscription { Id = Guid.NewGuid(), Delivery = delivery };
            if (reference == MvxReference.Strong)
                subscription.Strong = action;
            else
                subscription.Weak = new WeakReference<Action<object>>(action);

            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var forType))
                    _subscriptions[typeof(TMessage)] = forType = new Dictionary<Guid, Subscription>();
                forType[subscription.Id] = subscription;
            }
            return new MvxSubscriptionToken(subscription.Id, () => Remove(typeof(TMessage), subscription.Id), action);
        }

        private void Remove(Type messageType, Guid id)
        {
            lock (_subscriptions)
            {
                if (_subscriptions.TryGetValue(messageType, out var forType))
                    forType.Remove(id);
            }
        }
    }
}
