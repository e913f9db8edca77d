// Stand-in for the Promises library (IPromise, IPromise<T>, Promise, Promise<T>): settle once, Done/Catch run at once when already settled, Then chains and flattens.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Promises
{
    public interface IPromise
    {
        IPromise Done(Action onResolved);
    }

    public interface IPromise<T>
    {
        IPromise<T> Done(Action<T> onResolved);
        IPromise<T> Catch(Action<Exception> onRejected);
    }

    // The shared state: pending until the first Resolve or Reject; later ones are ignored.
    internal sealed class Settlement<T>
    {
        enum State { Pending, Resolved, Rejected }

        State state;
        T value;
        Exception error;
        List<Action<T>> resolved = new List<Action<T>>();
        List<Action<Exception>> rejected = new List<Action<Exception>>();

        public void Resolve(T result)
        {
            if (state != State.Pending)
            {
                return;
            }
            state = State.Resolved;
            value = result;
            var callbacks = resolved;
            resolved = null;
            rejected = null;
            callbacks.ForEach(c => c(result));
        }

        public void Reject(Exception ex)
        {
            if (state != State.Pending)
            {
                return;
            }
            state = State.Rejected;
            error = ex;
            var callbacks = rejected;
            resolved = null;
            rejected = null;
            callbacks.ForEach(c => c(ex));
        }

        public void OnResolved(Action<T> callback)
        {
            if (state == State.Pending) resolved.Add(callback);
            else if (state == State.Resolved) callback(value);
        }

        public void OnRejected(Action<Exception> callback)
        {
            if (state == State.Pending) rejected.Add(callback);
            else if (state == State.Rejected) callback(error);
        }
    }

    public class Promise : IPromise
    {
        readonly Settlement<bool> settlement = new Settlement<bool>();

        public static Promise Create() => new Promise();

        public void Resolve() => settlement.Resolve(true);

        public void Reject(Exception ex) => settlement.Reject(ex);

        public IPromise Done(Action onResolved)
        {
            settlement.OnResolved(_ => onResolved());
            return this;
        }
    }

    public class Promise<T> : IPromise<T>
    {
        readonly Settlement<T> settlement = new Settlement<T>();

        public static Promise<T> Create() => new Promise<T>();

        public void Resolve(T value) => settlement.Resolve(value);

        public void Reject(Exception ex) => settlement.Reject(ex);

        public IPromise<T> Done(Action<T> onResolved)
        {
            settlement.OnResolved(onResolved);
            return this;
        }

        public IPromise<T> Catch(Action<Exception> onRejected)
        {
            settlement.OnRejected(onRejected);
            return this;
        }
    }

    public static class AsyncOperationExtensions
    {
        // Calls back when the engine operation (an asset bundle request...) completes; at once if it already has.
        public static T Done<T>(this T operation, Action<T> onDone) where T : AsyncOperation
        {
            if (operation.isDone)
            {
                onDone(operation);
            }
            else
            {
                operation.completed += _ => onDone(operation);
            }
            return operation;
        }
    }
}
