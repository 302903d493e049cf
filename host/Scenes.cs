// Builds the game's scenes and prefabs in code, as the engine's editor files would. Each part lives in its
// own file: MenuScene.cs ("menu"), LevelScene.cs ("game_level0"...), Prefabs.cs (Resources prefabs),
// Effects.cs (world effects), MultiplayerScene.cs (the multiplayer screen).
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
    // Effects.cs: world effects placed in a level or menu scene, and the effect components of a player model.
    static partial void AddWorldEffects(Transform root);
    static partial void AddModelEffects(GameObject model, int index);
    // MultiplayerScene.cs: the multiplayer screen's panels, built under the menu's MenuMultiplayerUI screen.
    static partial void BuildMultiplayerUI(Transform screen);

    public static void AddRoom(string[] args) { AddRoomImpl(args); }

    // PlayerSpawner with its inspector values: the player models and the mode directors.
    internal static PlayerSpawner AddPlayerSpawner(GameObject go)
    {
        PlayerSpawner ps = go.AddComponent<PlayerSpawner>();
        ps.models = new GameObject[12];
        for (int i = 0; i < ps.models.Length; i++) ps.models[i] = Resources.Load<GameObject>("PlayerModel" + i);
        ps.directorDemo = Resources.Load<GameObject>("directorDemo");
        ps.directorSurvive = Resources.Load<GameObject>("directorSurvive");
        ps.directorDefence = Resources.Load<GameObject>("directorDefence");
        ps.directorDeathmatch = Resources.Load<GameObject>("directorDeathmatch");
        ps.directorAssault = Resources.Load<GameObject>("directorAssault");
        ps.directorTraining = Resources.Load<GameObject>("directorTraining");
        return ps;
    }
}
