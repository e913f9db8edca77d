/*
 * Contract for a view that receives its IBindable source through Init.
 */
namespace DataBinding
{
  public interface IBindView
  {
    void Init(IBindable source);
  }
}
