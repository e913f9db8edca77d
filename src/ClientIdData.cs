/*
 * Wraps a GoogleAnalytics value given at construction, replaceable through Data.
 */
using Belremex.Common.Rest.Api;

public class ClientIdData
{
    public ClientIdData(GoogleAnalytics data)
    {
        this.Data = data;
    }

    public GoogleAnalytics Data { get; set; }
}
