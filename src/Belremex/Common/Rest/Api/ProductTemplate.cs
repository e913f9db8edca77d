/*
 * Six product templates; an unset value means Simple.
 */
namespace Belremex.Common.Rest.Api
{
    public enum ProductTemplate
    {
        Simple,
        Pizza,
        Portion,
        Option,
        Sized,
        Pasta
    }
}
