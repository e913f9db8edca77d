/*
 * The untyped binding exposes a name and clears listeners; the generic one adds typed Get, Set
 * with a notify flag, and Action listeners.
 */
using System;

namespace DataBinding
{
  public interface IBinding
  {
    string Name
    {
      get;
    }

    void RemoveAllListeners();
  }

  public interface IBinding<TReadType, TWriteType> : IBinding
  {
    TReadType Get();
    void Set(TWriteType value, bool notify);
    void AddListener(Action<TReadType> handler);
    void RemoveListener(Action<TReadType> handler);
  }
}
