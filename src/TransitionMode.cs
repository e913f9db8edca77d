/// <summary>
/// Where a TransitionComponent plays from and to; 0 is its start (out), 1 its end (in).
/// </summary>
public enum TransitionMode
{
    // From the start to the end, replayed from 0 each time.
    Forward,
    // From the end back to the start, replayed from 1 each time.
    Backward,
    // From where it stands to the end.
    Appear,
    // From where it stands to the start.
    Out,
}
