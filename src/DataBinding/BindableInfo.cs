/*
 * Struct pairing a name string with a runtime Type, copied by value.
 */
namespace DataBinding
{
  public struct BindableInfo
  {
    public string name;
    public System.Type type;
  }
}
