/*
 * Three serving kinds, Serve, Each or Grams; zero means Serve.
 */
namespace Belremex.Common.Rest.Api
{
    public enum ServingType
    {
        Serve,
        Each,
        Grams
    }
}
