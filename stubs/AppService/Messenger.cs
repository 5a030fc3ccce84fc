// Stand-in for the outside AppService library: a message hub keyed by message type and token.
using System;
using System.Collections.Generic;

namespace AppService.Messenger
{
    public class Messenger
    {
        private readonly List<Tuple<object, object, Type, Delegate>> registrations = new List<Tuple<object, object, Type, Delegate>>();

        public static Messenger Default { get; } = new Messenger();

        public void Register<T>(object recipient, object token, Action<T> action)
        {
            lock (registrations)
            {
                registrations.Add(Tuple.Create(recipient, token, typeof(T), (Delegate)action));
            }
        }

        /// <summary>
        /// Calls every action registered for this message type and an equal token.
        /// </summary>
        public void Send<T>(T message, object token)
        {
            List<Tuple<object, object, Type, Delegate>> targets;
            lock (registrations)
            {
                targets = registrations.FindAll(r => r.Item3 == typeof(T) && Equals(r.Item2, token));
            }
            foreach (var target in targets)
            {
                ((Action<T>)target.Item4)(message);
            }
        }
    }
}
