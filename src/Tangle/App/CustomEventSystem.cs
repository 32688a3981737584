/*
 * Type-keyed publish/subscribe hub: listeners register under their event type T, and Raise<T>
 * calls the listeners stored under exactly typeof(T). Because T comes from the static type at the
 * call site, raising a derived event through a base-typed variable reaches only base-type
 * listeners.
 */
using System;
using System.Collections.Generic;

namespace Tangle.App
{
    public class CustomEventSystem
    {
        public delegate void EventDelegate<T>(T evt) where T : TangleEvent;

        /// <summary>
        /// Lists allow duplicates: a listener added twice runs twice, and RemoveListener drops one
        /// entry per call.
        /// </summary>
        private Dictionary<Type, List<Delegate>> _delegates;
        private readonly ITangleLogger _logger;

        public CustomEventSystem(ITangleLogger logger)
        {
            _logger = logger;
            _delegates = new Dictionary<Type, List<Delegate>>();
        }

        public void AddListner<T>(EventDelegate<T> listner) where T : TangleEvent
        {
            if (_delegates.ContainsKey(typeof(T)))
                _delegates[typeof(T)].Add(listner);
            else
                _delegates.Add(typeof(T), new List<Delegate> { listner });
        }

        public void RemoveListener<T>(EventDelegate<T> listener) where T : TangleEvent
        {
            if (_delegates.ContainsKey(typeof(T)))
                _delegates[typeof(T)].Remove(listener);
        }

        public void ClearEventListenersOfType<T>() where T : TangleEvent
        {
            // The emptied list stays as the value for that key, so a later Raise finds the key and
            // copies an empty list.
            if (_delegates.ContainsKey(typeof(T)))
                _delegates[typeof(T)].Clear();
        }

        public void ClearAllEventListeners()
        {
            _delegates.Clear();
        }

        public void Raise<T>(T evt) where T : TangleEvent
        {
            if (evt == null)
                throw new ArgumentException("evt");

            if (!_delegates.ContainsKey(typeof(T)))
                return;

            // clone the delegates list, since we're handing off full context of the dictionary
            // to listeners this avoids a modification to the dictionary causing problems in the for loop
            var lst = new List<Delegate>();
            // Listeners can add or remove listeners during dispatch without disturbing this loop;
            // a listener removed mid-dispatch still runs this time.
            lst.AddRange(_delegates[typeof(T)]);

            for (int x = 0; x < lst.Count; x++)
            {
                try
                {
                    var del = lst[x] as EventDelegate<T>;

                    if (del != null)
                    {
                        del(evt);
                    }
                }
                catch (Exception ex)
                {
                    // A throwing listener is logged, and the loop goes on to the remaining
                    // listeners.
                    _logger.Error($"Event listener had an error - {ex.Message}");
                    continue;
                }
            }
        }
    }
}
