/*
 * Fifteen menu entry statuses; Available is first, so it is the zero value of an unset field.
 */
namespace Belremex.Common.Rest.Api
{
    public enum MenuEntryStatus
    {
        Available,
        New,
        OutOfStock,
        NotReleased,
        Invalid,
        Disabled,
        Empty,
        NoPrice,
        NoAvailability,
        OutOfTradePeriod,
        OptedOut,
        Unavailable,
        MissingData,
        Secret,
        ConditionsNotMet
    }
}
