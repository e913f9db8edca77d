namespace DataBinding
{
    /// <summary>
    /// Named value store that can also hand out bindings.
    /// </summary>
    public interface IDataService : IBindable
    {
        T Get<T>(string name);
        void Set<T>(string name, T value);
    }
}
