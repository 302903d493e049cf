/*
 * Loads a scene by name through Unity's SceneManager, closing the open ones.
 */
using UnityEngine.SceneManagement;

public static class SceneLoader
{
    public static int networkIdConst = 0;

    public static void LoadLevel(string sceneName, string second)
    {
        SceneManager.LoadScene(sceneName);
    }
}
