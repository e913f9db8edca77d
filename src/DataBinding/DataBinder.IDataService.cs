namespace DataBinding
{
    /// <summary>
    /// Named value store that can also hand out bindings.
    /// </summary>
    public partial interface IDataService : IBindable
    {
    }
}
