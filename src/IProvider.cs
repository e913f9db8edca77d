/// <summary>
/// Single method that hands in a value of type T.
/// </summary>
public interface IProvider<T>
{
  void Provide(T data);
}
