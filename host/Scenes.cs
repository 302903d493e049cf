// Builds the game's scenes and prefabs in code, as the engine's editor files would. Each part lives in its
// own file: MenuScene.cs ("menu"), LevelScene.cs ("game_level0"...), Prefabs.cs (Resources prefabs).
using UnityEngine;

public static partial class Scenes
{
    static bool prefabsBuilt;

    public static void Register()
    {
        if (!prefabsBuilt)
        {
            using (Resources.PrefabScope()) RegisterPrefabs();
            prefabsBuilt = true;
        }
        RegisterMenu();
        RegisterLevels();
    }

    static partial void RegisterPrefabs();
    static partial void RegisterMenu();
    static partial void RegisterLevels();
    static partial void AddRoomImpl(string[] args);

    public static void AddRoom(string[] args) { AddRoomImpl(args); }
}
