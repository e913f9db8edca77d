/// <summary>
/// Native bridge: delivers order and client-id data by callback, sets up and saves the cart, sends
/// content, and exits with a code.
/// </summary>
public interface INativeBridge : IAsyncDataProvider<CurrentOrderData>, IAsyncDataProvider<DefaultOrderData>, IAsyncDataProvider<ClientIdData>
{
  void InitCart(string orderItemId);
  void SendToNative(NativeContentContainer content);
  void SaveToCart(PizzaModel pizzaModel);
  void Exit(ExitCode exitCode, string message = "");
}
