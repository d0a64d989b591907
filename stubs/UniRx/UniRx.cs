// Stand-in for UniRx: IObservable, IObserver, Subject, Subscribe(Action) and ObserveOnMainThread,
// which hands each value to a dispatcher script that the player loop pumps every frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    /// <summary>
    /// Only OnNext exists in this stub. UniRx observers also have OnError and OnCompleted, and its
    /// Subject passes those on as well.
    /// </summary>
    public interface IObserver<T>
    {
        void OnNext(T value);
    }

    public interface IObservable<T>
    {
        IDisposable Subscribe(IObserver<T> observer);
    }

    public class Subject<T> : IObservable<T>, IObserver<T>
    {
        readonly List<IObserver<T>> observers = new List<IObserver<T>>();

        public void OnNext(T value)
        {
            lock (observers)
                observers.ForEach(o => o.OnNext(value));
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (observers)
                observers.Add(observer);
            return new Subscription(() => { lock (observers) observers.Remove(observer); });
        }
    }

    public static class Observable
    {
        class Observer<T> : IObserver<T>
        {
            public Action<T> Next;
            public void OnNext(T value) => Next(value);
        }

        class MainThreadObservable<T> : IObservable<T>
        {
            public IObservable<T> Source;
            public IDisposable Subscribe(IObserver<T> observer) =>
                Source.Subscribe(new Observer<T> { Next = value => MainThreadDispatcher.Post(() => observer.OnNext(value)) });
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => source.Subscribe(new Observer<T> { Next = onNext });

        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source)
        {
            MainThreadDispatcher.Ensure();
            return new MainThreadObservable<T> { Source = source };
        }
    }

    class Subscription : IDisposable
    {
        readonly Action dispose;
        public Subscription(Action dispose) { this.dispose = dispose; }
        public void Dispose() => dispose();
    }

    public class MainThreadDispatcher : MonoBehaviour
    {
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        static MainThreadDispatcher instance;

        public static void Post(Action action) => queue.Enqueue(action);

        internal static void Ensure()
        {
            if (instance == null)
                instance = new GameObject("MainThreadDispatcher").AddComponent<MainThreadDispatcher>();
        }

        void Update()
        {
            while (queue.TryDequeue(out Action action))
            {
                try { action(); }
                catch (Exception e) { Debug.LogError(e); }
            }
        }
    }
}
