/// <summary>
/// True when every bit of flag is set in value; None is always contained.
/// </summary>
public static class EnumExtensions
{
    public static bool HasFlag(this ResetOptions value, ResetOptions flag)
    {
        return (value & flag) == flag;
    }
}
