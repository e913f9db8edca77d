/*
 * Collects callbacks until Complete is called and runs them in the order they were added, and
 * afterwards runs any new callback at once. Done and Then behave alike.
 */
using System;
using System.Collections.Generic;

namespace Belremex
{
    public sealed class AsyncChain : IAsyncChain
    {
        private readonly List<Action> callbacks = new List<Action>();
        private bool complete = false;

        public IAsyncChain Done(Action callback)
        {
            if (complete)
            {
                callback();
            }
            else
            {
                callbacks.Add(callback);
            }
            return this;
        }

        /// <summary>
        /// Runs the action once this chain finishes; what is chained after it runs after it.
        /// </summary>
        public IAsyncChain Then(Action callback)
        {
            return Done(callback);
        }

        public void Complete()
        {
            if (complete)
            {
                return;
            }
            // Set before the loop, so a callback that adds another through Done runs it at once
            // rather than changing the list mid-loop.
            complete = true;
            foreach (var callback in callbacks)
            {
                callback();
            }
            callbacks.Clear();
        }
    }
}
