/*
 * Registers and dispatches three kinds of handler found by reflection: awake systems run on a new
 * component, named events run by a string, and async events run by the type of their argument. Add
 * scans an assembly once, creates an instance of each non-abstract class marked [ObjectSystem],
 * [Event] or [AsyncEvent], and files it in a dictionary of lists. Create, Awake, Run and RunAsync
 * then only look those lists up. Handlers run in the order their types were found. Run and
 * RunAsync log a failing handler and go on to the next one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ETModel
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ObjectSystemAttribute : Attribute
    {
    }

    /// <summary>
    /// AllowMultiple lets one class answer several event names; Add creates a separate instance of
    /// it for each name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class EventAttribute : Attribute
    {
        public string Type { get; }

        public EventAttribute(string type)
        {
            this.Type = type;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AsyncEventAttribute : Attribute
    {
    }

    public interface IAwakeSystem
    {
        Type Type();
        void Run(object o);
    }

    /// <summary>
    /// Type() is the key the system is filed under, and Run casts the object to T before calling
    /// Awake.
    /// </summary>
    public abstract class AwakeSystem<T> : IAwakeSystem
    {
        public Type Type()
        {
            return typeof(T);
        }

        public void Run(object o)
        {
            this.Awake((T)o);
        }

        public abstract void Awake(T self);
    }

    public abstract class AEvent
    {
        public abstract void Run();
    }

    public interface IAsyncEvent
    {
        Type Type();
    }

    /// <summary>
    /// Type() returns A, the key RunAsync looks handlers up by; Handle is the public way into the
    /// protected Run.
    /// </summary>
    public abstract class AAsyncEvent<A> : IAsyncEvent
    {
        public Type Type()
        {
            return typeof(A);
        }

        public ETTask Handle(A arg)
        {
            return this.Run(arg);
        }

        protected abstract ETTask Run(A arg);
    }

    /// <summary>
    /// Finds the [ObjectSystem], [Event] and [AsyncEvent] classes of the loaded assemblies and
    /// runs them; its Update is the main loop's tick.
    /// </summary>
    public sealed class EventSystem
    {
        public static EventSystem Instance { get; } = new EventSystem();

        /// <summary>
        /// Assemblies already scanned; Add returns early on a repeat, so handlers are never
        /// registered twice.
        /// </summary>
        private readonly List<Assembly> assemblies = new List<Assembly>();
        private readonly Dictionary<Type, List<IAwakeSystem>> awakeSystems = new Dictionary<Type, List<IAwakeSystem>>();
        private readonly Dictionary<string, List<AEvent>> events = new Dictionary<string, List<AEvent>>();
        private readonly Dictionary<Type, List<IAsyncEvent>> asyncEvents = new Dictionary<Type, List<IAsyncEvent>>();

        public IReadOnlyList<Assembly> Assemblies => this.assemblies;

        public void Add(Assembly assembly)
        {
            if (this.assemblies.Contains(assembly))
            {
                return;
            }
            this.assemblies.Add(assembly);

            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsAbstract)
                {
                    continue;
                }
                // Activator.CreateInstance needs a public parameterless constructor, so a marked
                // class without one makes the whole Add throw.
                if (type.GetCustomAttribute<ObjectSystemAttribute>() != null && Activator.CreateInstance(type) is IAwakeSystem awake)
                {
                    GetList(this.awakeSystems, awake.Type()).Add(awake);
                }
                foreach (EventAttribute attribute in type.GetCustomAttributes<EventAttribute>())
                {
                    // A direct cast rather than an is-check: an [Event] class that isn't an AEvent
                    // throws InvalidCastException and stops the scan.
                    GetList(this.events, attribute.Type).Add((AEvent)Activator.CreateInstance(type));
                }
                if (type.GetCustomAttribute<AsyncEventAttribute>() != null && Activator.CreateInstance(type) is IAsyncEvent asyncEvent)
                {
                    GetList(this.asyncEvents, asyncEvent.Type()).Add(asyncEvent);
                }
            }
        }

        /// <summary>
        /// Returns the list under key, adding an empty one first when absent, so callers can always
        /// Add to the result.
        /// </summary>
        private static List<V> GetList<K, V>(Dictionary<K, List<V>> dict, K key)
        {
            if (!dict.TryGetValue(key, out List<V> list))
            {
                list = new List<V>();
                dict.Add(key, list);
            }
            return list;
        }

        /// <summary>
        /// Creates a component and runs its awake systems.
        /// </summary>
        public T Create<T>() where T : Component, new()
        {
            // The component is built with new T() and awakened before it is returned, so the
            // caller gets it fully set up.
            var component = new T();
            this.Awake(component);
            return component;
        }

        public void Awake(object component)
        {
            // Lookup is by the exact runtime type, so a system registered for a base class is not
            // run for a subclass; a type with no systems is left as is.
            if (!this.awakeSystems.TryGetValue(component.GetType(), out List<IAwakeSystem> list))
            {
                return;
            }
            foreach (IAwakeSystem system in list)
            {
                system.Run(component);
            }
        }

        public void Run(string type)
        {
            // An unknown event name does nothing. Each handler's exception is logged so the
            // remaining handlers still run.
            if (!this.events.TryGetValue(type, out List<AEvent> list))
            {
                return;
            }
            foreach (AEvent e in list)
            {
                try
                {
                    e.Run();
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }
            }
        }

        public async ETTask RunAsync<A>(A arg)
        {
            // Handlers run one after another, each awaited before the next starts. The cast relies
            // on every handler filed under typeof(A) being an AAsyncEvent<A>; a failing cast is
            // inside the try and is logged like a handler error.
            if (!this.asyncEvents.TryGetValue(typeof(A), out List<IAsyncEvent> list))
            {
                return;
            }
            foreach (IAsyncEvent e in list)
            {
                try
                {
                    await ((AAsyncEvent<A>)e).Handle(arg);
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }
            }
        }

        /// <summary>
        /// One tick of the main loop: posted continuations, then due timers.
        /// </summary>
        public void Update()
        {
            MainThreadSynchronizationContext.Instance.Update();
            // TimerComponent may not exist yet, so its Update is skipped while Instance is null.
            TimerComponent.Instance?.Update();
        }
    }
}
