/// <summary>
/// Compile-time constants for the player's company and product name, bundle identifiers, bundle
/// version, Android version code and minimum Android SDK level.
/// </summary>
public static class AppPlayerSettings
{
  public const string companyName = "Belremex";
  public const string productName = "Belremex Pizza Chef AR";
  public const string bundleIdentifier = "au.com.belremex.PizzaChef";
  public const string bundleVersion = "1.0";
  public const string iPhoneBundleIdentifier = "au.com.belremex.PizzaChef";
  public const int androidBundleVersionCode = 1;
  public const int androidMinSdkVersion = 19;
}
