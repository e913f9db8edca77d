/*
 * Loads the Scenes.PizzaChef scene on Start; StartIOS loads the same scene and ignores its data
 * argument.
 */
using Belremex.Common.Rest.Api;
using UnityEngine.SceneManagement;

public class SceneLoader : UnityEngine.MonoBehaviour
{
    void Start()
    {
        // Start PizzaChef by Default
        SceneManager.LoadScene(Scenes.PizzaChef);
    }

    void StartIOS(PizzaChefDetails data)
    {
        SceneManager.LoadScene(Scenes.PizzaChef);
    }
}
