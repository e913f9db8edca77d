/*
 * Generic get and set of stored values, keyed by a string name.
 */
namespace DataBinding
{
  public partial interface IDataService
  {
    T Get<T>(string name);
    void Set<T>(string name, T value);
  }
}
