namespace DataBinding
{
  /// <summary>
  /// A binding that reads and writes the same type.
  /// </summary>
  public interface IBinding<T> : IBinding<T, T>
  {
  }
}
