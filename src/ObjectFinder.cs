/*
 * Caches references to scene singletons found with FindObjectOfType and Camera.main. Every getter
 * first compares the active scene's name with the one recorded at the last Initialise, and
 * refreshes all caches when it differs. After that, a single field that is null, including one
 * whose object Unity has destroyed, is searched for on its own.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

// Finds the scene-wide managers once per scene and keeps them. A missing or destroyed one is
// looked up again on the next request, so objects spawned later (the Director) are found then.
public static class ObjectFinder
{
    static string sceneName;
    static MenuManager menuManager;
    static GameManager gameManager;
    static PlayerSpawner playerSpawner;
    static Director director;
    static Camera mainCamera;
    static ArmoryManager armoryManager;

    public static void Initialise()
    {
        sceneName = SceneManager.GetActiveScene().name;
        menuManager = Object.FindObjectOfType<MenuManager>();
        gameManager = Object.FindObjectOfType<GameManager>();
        playerSpawner = Object.FindObjectOfType<PlayerSpawner>();
        director = Object.FindObjectOfType<Director>();
        mainCamera = Camera.main;
        armoryManager = Object.FindObjectOfType<ArmoryManager>();
    }

    static void CheckScene()
    {
        // Only the name is compared, so reloading the same scene keeps the cache; destroyed
        // objects then read as null and are found again in the getters.
        if (sceneName != SceneManager.GetActiveScene().name)
        {
            Initialise();
        }
    }

    public static MenuManager GetMenuManager()
    {
        CheckScene();
        if (menuManager == null)
        {
            menuManager = Object.FindObjectOfType<MenuManager>();
        }
        return menuManager;
    }

    public static GameManager GetGameManager()
    {
        CheckScene();
        if (gameManager == null)
        {
            gameManager = Object.FindObjectOfType<GameManager>();
        }
        return gameManager;
    }

    public static UIManager GetUIManager()
    {
        GameManager gm = GetGameManager();
        if (gm != null)
        {
            // GameManager is preferred; a scene without one gets the MenuManager.
            return gm;
        }
        return GetMenuManager();
    }

    public static PlayerSpawner GetPlayerSpawner()
    {
        CheckScene();
        if (playerSpawner == null)
        {
            playerSpawner = Object.FindObjectOfType<PlayerSpawner>();
        }
        return playerSpawner;
    }

    public static Director GetDirector()
    {
        CheckScene();
        if (director == null)
        {
            director = Object.FindObjectOfType<Director>();
        }
        return director;
    }

    public static Camera GetCamera()
    {
        CheckScene();
        if (mainCamera == null)
        {
            // Camera.main is the enabled camera tagged MainCamera; if there is none, the result
            // stays null and is looked up again on the next call.
            mainCamera = Camera.main;
        }
        return mainCamera;
    }

    public static ArmoryManager GetArmorymanager()
    {
        CheckScene();
        if (armoryManager == null)
        {
            armoryManager = Object.FindObjectOfType<ArmoryManager>();
        }
        return armoryManager;
    }

    // The menu scene runs PlayerSpawner's demo battle behind the menu screens.
    public static bool GetDemoMode()
    {
        // Reads the active scene directly, without the cache.
        return SceneManager.GetActiveScene().name == "menu";
    }
}
