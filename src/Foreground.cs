/// <summary>
/// A colour panel used as the foreground, drawn over the views it covers.
/// </summary>
public class Foreground : ColorPanel {

}
