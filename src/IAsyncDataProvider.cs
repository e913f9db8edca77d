/// <summary>
/// Registers a callback that is handed a value of type T.
/// </summary>
public interface IAsyncDataProvider<T>
{
  void OnData(System.Action<T> callback);
}
