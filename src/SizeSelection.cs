/// <summary>
/// Size choice where Unknown, the zero value, precedes Large and ExtraLarge.
/// </summary>
public enum SizeSelection
{
    Unknown,
    Large,
    ExtraLarge,
}
