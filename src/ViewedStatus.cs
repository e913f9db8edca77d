/// <summary>
/// Four viewed statuses; NeverSeen is the zero default.
/// </summary>
public enum ViewedStatus
{
    NeverSeen,
    NotVisible,
    Visible,
    TimedOut,
}
