// Stand-in for the outside AppService library: the service locator and the UI-thread helper.
using System;
using System.Collections.Generic;
using System.Windows;

namespace AppService.Core
{
    /// <summary>
    /// One instance per type: a set instance, or a concrete type made on first request. An
    /// interface nobody set gives null.
    /// </summary>
    public static class IoC
    {
        private static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void Set<T>(T instance)
        {
            lock (instances)
            {
                instances[typeof(T)] = instance;
            }
        }

        public static T Get<T>()
        {
            return (T)Get(typeof(T));
        }

        public static object Get(Type type)
        {
            lock (instances)
            {
                object instance;
                if (!instances.TryGetValue(type, out instance))
                {
                    if (type.IsInterface || type.IsAbstract)
                    {
                        return null;
                    }
                    instance = Activator.CreateInstance(type);
                    instances[type] = instance;
                }
                return instance;
            }
        }
    }

    public static class Execute
    {
        /// <summary>
        /// Runs the action on the UI thread and returns when it is done.
        /// </summary>
        public static void OnUIThread(Action action)
        {
            if (Application.Current == null || Application.Current.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(action);
            }
        }
    }
}
