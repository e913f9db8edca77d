/*
 * Holds a single ProductDetails, set at construction and replaceable through Data.
 */
using Belremex.Common.Rest.Api;

public class DefaultOrderData
{
    public DefaultOrderData(ProductDetails data)
    {
        Data = data;
    }

    public ProductDetails Data { get; set; }
}
