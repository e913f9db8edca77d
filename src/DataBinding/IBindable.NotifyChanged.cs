/*
 * Change notification whose name defaults to the caller via CallerMemberName.
 */
using System.Runtime.CompilerServices;

namespace DataBinding
{
  public partial interface IBindable
  {
    void NotifyChanged<T>(T value, [CallerMemberName] string name = null);
  }
}
