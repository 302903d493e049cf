// Builds the game's scenes and prefabs in code, as the engine's editor files would.
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class Scenes
{
    public static void Register()
    {
        SceneManager.RegisterScene("menu", () => new GameObject("Main Camera") { tag = "MainCamera" });
    }

    public static void AddRoom(string[] args)
    {
        Debug.Log("addroom: not available yet");
    }
}
