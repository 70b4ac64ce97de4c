/*
 * Keeps a registry of message handlers keyed by HandlerID and passes each notification to every
 * registered handler. Instance gives one shared registry, though the public constructor can still
 * create separate ones. Add, Remove and Notity all take the same per-instance lock, so changes to
 * the registry never overlap the loop that sends a notification. Notity only starts one task per
 * handler and does not wait, so handlers run concurrently and in no set order.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace evritra.mivenor.service.framework.smartdevice
{
    public class MessageHandlerHelper : IMessageHandlerList, IObserverList<IMessageHandler>
    {
        private static volatile MessageHandlerHelper _instance = null;
        private static readonly object _instanceLock = new object();
        private Dictionary<string, IMessageHandler> _observers;

        public static MessageHandlerHelper Instance
        {
            get
            {
                // Once the instance exists, callers return here without locking; volatile makes
                // the stored reference visible to every thread.
                if (_instance != null)
                {
                    return _instance;
                }

                // Only one first caller creates the instance, so no handler is added to a discarded one.
                lock (_instanceLock)
                {
                    return _instance ?? (_instance = new MessageHandlerHelper());
                }
            }
        }

        private readonly object _lock;

        public MessageHandlerHelper()
        {
            _observers = new Dictionary<string, IMessageHandler>();
            _lock = new object();
        }

        public void Add(IMessageHandler observer)
        {
            lock (_lock)
            {
                // A handler whose HandlerID is already registered replaces the earlier one, so
                // each ID maps to one handler.
                if (!_observers.ContainsKey(observer.HandlerID))
                {
                    _observers.Add(observer.HandlerID, observer);
                }

                else
                {
                    _observers[observer.HandlerID] = observer;
                }
            }
        }

        public void Remove(IMessageHandler observer)
        {
            lock (_lock)
            {
                if (_observers.ContainsKey(observer.HandlerID))
                {
                    _observers.Remove(observer.HandlerID);
                }
            }
        }

        public void Notity(string tag, object content)
        {
            lock (_lock)
            {
                foreach (KeyValuePair<string, IMessageHandler> observer in _observers)
                {
                    // Each task captures its own loop element, so every handler gets called.
                    Task.Factory.StartNew(() => { observer.Value.Do(tag, content); });
                }
            }
        }
    }
}
