/// <summary>
/// Three exit outcomes: Checkout, Canceled or Error; zero means Checkout.
/// </summary>
public enum ExitCode
{
  Checkout,
  Canceled,
  Error,
}
