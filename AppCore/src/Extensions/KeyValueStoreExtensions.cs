/*
 * Keeps the most recent order status under one fixed key in the key-value store and announces each
 * change. UpdateMostRecentOrder stores the order, or removes the key when given null, and only
 * then publishes MostRecentOrderChangedMessage. Subscribers that read the store therefore see the
 * new value, and the message is published in both cases.
 */
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using AppCore.Messaging.Messages;
using MvvmCross.Plugin.Messenger;
using MibeRex.Entities;

namespace AppCore.Extensions
{
    public static class KeyValueStoreExtensions
    {
        public static OrderStatus GetMostRecentOrder(this IKeyValueStore keyValueStore)
            => keyValueStore.Get<OrderStatus>(KeyValuePair.StoreKey.MostRecentOrderV4);
        
        public static void UpdateMostRecentOrder(this IKeyValueStore keyValueStore, OrderStatus order, IMvxMessenger messenger, bool updateMostRecentOrder = false)
        {
            if (order == null)
                keyValueStore.Remove(KeyValuePair.StoreKey.MostRecentOrderV4);
            else
                keyValueStore.Store(KeyValuePair.StoreKey.MostRecentOrderV4, order);
    
            messenger.Publish(new MostRecentOrderChangedMessage(keyValueStore, order, updateMostRecentOrder));
        }
    }
}
