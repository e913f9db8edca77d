/*
 * Each physics step while Escape is held, asks the injected app to exit to native.
 */
using UnityEngine;
using Zenject;

public class AndroidBackButton : MonoBehaviour
{
    [Inject]
    private PizzaChefApp app;
    private void FixedUpdate()
    {
        if (Input.GetKey(KeyCode.Escape))
        {
            Debug.Log("Canceling via android back button...");
            app.ExitToNative(true);
        }
    }
}
