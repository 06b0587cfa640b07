/*
 * Routes messages by string key to subscribed delegates. Each Publish overload, taking zero to
 * four arguments, calls those handlers of the key whose runtime type is exactly the matching
 * Action, in the order they subscribed.
 */
using System;
using System.Collections.Generic;

namespace ETHotfix
{
    /// <summary>
    /// A battlefield's message bus: a handler subscribed under a key with the matching
    /// Action&lt;...&gt; gets every message published under it.
    /// </summary>
    public class MsgManager
    {
        /// <summary>
        /// Handlers are kept per key in subscription order. The same handler can be added twice and
        /// then runs once for each entry.
        /// </summary>
        private readonly Dictionary<string, List<Delegate>> handlers = new Dictionary<string, List<Delegate>>();

        public void Subscribe(string key, Delegate handler)
        {
            if (!this.handlers.TryGetValue(key, out List<Delegate> list))
            {
                list = new List<Delegate>();
                this.handlers.Add(key, list);
            }
            list.Add(handler);
        }

        private Delegate[] Get(string key)
        {
            // Returns a copy, so handlers that subscribe during a publish do not join the current
            // round. An unknown key yields no handlers.
            return this.handlers.TryGetValue(key, out List<Delegate> list) ? list.ToArray() : Array.Empty<Delegate>();
        }

        public void Publish(string key)
        {
            // A handler of another delegate type is skipped without error; for example, an
            // Action<int> under a key published with no arguments is never called.
            foreach (Delegate d in this.Get(key))
            {
                (d as Action)?.Invoke();
            }
        }

        public void Publish<A>(string key, A a)
        {
            foreach (Delegate d in this.Get(key))
            {
                (d as Action<A>)?.Invoke(a);
            }
        }

        public void Publish<A, B>(string key, A a, B b)
        {
            foreach (Delegate d in this.Get(key))
            {
                (d as Action<A, B>)?.Invoke(a, b);
            }
        }

        public void Publish<A, B, C>(string key, A a, B b, C c)
        {
            foreach (Delegate d in this.Get(key))
            {
                (d as Action<A, B, C>)?.Invoke(a, b, c);
            }
        }

        public void Publish<A, B, C, D>(string key, A a, B b, C c, D d4)
        {
            foreach (Delegate d in this.Get(key))
            {
                (d as Action<A, B, C, D>)?.Invoke(a, b, c, d4);
            }
        }
    }
}
