using UnityEngine;
using UnityEngine.SceneManagement;

/*
 * Class: To Handle Welcome Scene
 */
public class WelcomeScene : MonoBehaviour {

    // BUTTON ACTION INVOKE WHEN TAPPED
    public void GoToMenu()
    {
        SceneManager.LoadScene(Constants.MENU_SCENE);
    }
}
