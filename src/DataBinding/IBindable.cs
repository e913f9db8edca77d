/*
 * Anything that hands out a typed binding for a named value, as Binder and DataService do.
 */
namespace DataBinding
{
    public partial interface IBindable
    {
        IBinding<T> Bind<T>(string name);
    }
}
