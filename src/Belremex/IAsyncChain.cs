using System;

namespace Belremex
{
    /// <summary>
    /// Something that finishes later and never fails; callbacks run in the order they were added,
    /// at once when it has already finished.
    /// </summary>
    public interface IAsyncChain
    {
        IAsyncChain Done(Action callback);
        IAsyncChain Then(Action callback);
    }
}
