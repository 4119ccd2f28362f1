// Replacement for UniRx (BooleanNotifier, MessageBroker): written from the program's calls.
using System;
using System.Collections.Generic;

namespace UniRx
{
    /// <summary>A flag that tells its subscribers each time it is set (not its value at subscription).</summary>
    public class BooleanNotifier : IObservable<bool>
    {
        readonly Subject<bool> boolTrigger = new Subject<bool>();
        bool boolValue;

        public BooleanNotifier(bool initialValue = false) { boolValue = initialValue; }

        public bool Value
        {
            get { return boolValue; }
            set
            {
                boolValue = value;
                boolTrigger.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<bool> observer) { return boolTrigger.Subscribe(observer); }
    }

    public interface IMessageBroker
    {
        void Publish<T>(T message);
        IObservable<T> Receive<T>();
    }

    /// <summary>In-memory publish and subscribe by message type.</summary>
    public class MessageBroker : IMessageBroker, IDisposable
    {
        public static readonly IMessageBroker Default = new MessageBroker();

        /// <summary>
        /// UniRx locks this dictionary in Publish, Receive and Dispose, but this stub takes no
        /// lock, so calls from several threads at once are not guarded here.
        /// </summary>
        readonly Dictionary<Type, object> notifiers = new Dictionary<Type, object>();
        bool isDisposed;

        public void Publish<T>(T message)
        {
            object notifier;
            if (isDisposed || !notifiers.TryGetValue(typeof(T), out notifier)) return;
            ((Subject<T>)notifier).OnNext(message);
        }

        public IObservable<T> Receive<T>()
        {
            if (isDisposed) throw new ObjectDisposedException("MessageBroker");
            object notifier;
            if (!notifiers.TryGetValue(typeof(T), out notifier))
            {
                notifier = new Subject<T>();
                notifiers.Add(typeof(T), notifier);
            }
            return Observable.AsObservable((IObservable<T>)notifier);
        }

        public void Dispose()
        {
            if (isDisposed) return;
            isDisposed = true;
            notifiers.Clear();
        }
    }
}
