// The host's typed commands, one a line: they drive the frame loop and the controls the way a player would
// and print what is shown. Run() is what the console program and the tests call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Commands
{
    /// <summary>
    /// Invariant culture for every number parsed from a command and every number printed, so "0.5"
    /// reads and prints the same whatever the machine's locale.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Press state per object name, kept between the down, drag and up commands so a drag moves on
    /// from where the press began. Start clears it.
    /// </summary>
    static readonly Dictionary<string, PointerEventData> pointers = new Dictionary<string, PointerEventData>();

    /// <summary>
    /// Printed by the help command and after any unknown command.
    /// </summary>
    public const string Help =
        "load SCENE | frames N | seconds S | click NAME | toggle NAME on|off | slider NAME V | dropdown NAME I |\n" +
        "input NAME TEXT | down NAME [X Y] | drag NAME DX DY | up NAME | axis NAME V | button NAME down|up |\n" +
        "key KEYCODE down|up | press KEYCODE | show | texts | screens | chars | effects | prefs | addroom NAME PROPS... |\n" +
        "join NAME PING | ping MS | drop | remote NAME | quit";

    // Starts a fresh engine with the game's scenes and prefabs, loads "menu", runs the commands and returns
    // everything printed (logs included).
    public static string Run(IEnumerable<string> lines, string prefsFile = null)
    {
        // Everything written to Debug.Out during the run, logs included, lands in this writer. The
        // old writer is put back in the finally block even when an uncaught exception leaves
        // Execute.
        var output = new StringWriter();
        TextWriter old = Debug.Out;
        Debug.Out = output;
        try
        {
            Start(prefsFile);
            // Stops at the first line after which Execute reports a quit. The lines after it are
            // never run.
            foreach (string line in lines) if (!Execute(line)) break;
        }
        finally { Debug.Out = old; }
        return output.ToString();
    }

    public static void Start(string prefsFile)
    {
        // Each start resets the frame loop and forgets any pointer still held down from an earlier
        // run.
        EngineLoop.Reset();
        pointers.Clear();
        // The prefs file is taken in this order: the argument, then the PLAYERPREFS_FILE variable,
        // then playerprefs.txt in the working directory.
        PlayerPrefs.Open(prefsFile ?? Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? Path.Combine(Directory.GetCurrentDirectory(), "playerprefs.txt"));
        // The variable is filled only when it is unset, so a value set outside the program wins.
        if (Environment.GetEnvironmentVariable("TIME_SERVER_URL") == null) Environment.SetEnvironmentVariable("TIME_SERVER_URL", TimeServer.Url);
        // Scenes are registered before the first load, so that "menu" and the level scenes can be
        // found by name.
        Scenes.Register();
        SceneManager.LoadScene("menu");
    }

    static void Print(string s) { Debug.Out.WriteLine(s); }

    // Returns false when the program should end.
    public static bool Execute(string line)
    {
        line = line.Trim();
        // Blank lines and lines starting with # are skipped. They print nothing and never end the
        // run.
        if (line.Length == 0 || line.StartsWith("#")) return true;
        // Each command is echoed, so the output reads as a transcript of command and response.
        Print("> " + line);
        string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // Everything from the third word on, joined with single spaces, so "input Name hello
        // world" enters "hello world". Runs of spaces collapse, and only the input command uses
        // it.
        string rest = a.Length > 2 ? string.Join(" ", a.Skip(2)) : "";
        try
        {
            switch (a[0])
            {
                case "load": SceneManager.LoadScene(a[1]); break;
                case "frames": Frames(int.Parse(a[1], Inv)); break;
                // Seconds become whole frames, rounded up. With a frame step of 0.02, "seconds
                // 0.05" gives 2.5 and so runs 3 frames.
                case "seconds": Frames(Mathf.CeilToInt(float.Parse(a[1], Inv) / EngineLoop.FrameStep)); break;
                case "click": Click(a[1]); break;
                // Any word other than "on" switches the toggle off.
                case "toggle": Find<Toggle>(a[1]).isOn = a[2] == "on"; break;
                case "slider": Find<Slider>(a[1]).value = float.Parse(a[2], Inv); break;
                case "dropdown": Find<Dropdown>(a[1]).value = int.Parse(a[2], Inv); break;
                case "input":
                    // Enter reports false when the field is not interactable, and nothing is typed
                    // then.
                    if (!Find<InputField>(a[1]).Enter(rest)) Print(a[1] + " is not interactable");
                    break;
                // A press position is used only when both X and Y are given. Otherwise Pointer
                // presses at the object's own position.
                case "down": Pointer(a[1], "down", a.Length > 3 ? new Vector2(float.Parse(a[2], Inv), float.Parse(a[3], Inv)) : (Vector2?)null); break;
                case "drag": Pointer(a[1], "drag", new Vector2(float.Parse(a[2], Inv), float.Parse(a[3], Inv))); break;
                case "up": Pointer(a[1], "up", null); break;
                case "axis": Input.SetAxis(a[1], float.Parse(a[2], Inv)); break;
                // For button and key, anything other than "down" releases.
                case "button": Input.SetButton(a[1], a[2] == "down"); break;
                case "key": Input.SetKey(Key(a[1]), a[2] == "down"); break;
                case "press":
                    // The key is held for exactly one frame and then released, so code polling
                    // input sees one press.
                    Input.SetKey(Key(a[1]), true);
                    Frames(1);
                    Input.SetKey(Key(a[1]), false);
                    break;
                case "show": Screens(); Texts(); Characters(); break;
                case "screens": Screens(); break;
                case "texts": Texts(); break;
                case "chars": Characters(); break;
                case "effects": Scenes.PrintEffects(); break;
                case "prefs":
                    // Values are formatted with the invariant culture, as every other number
                    // printed.
                    foreach (var kv in PlayerPrefs.All()) Print("pref " + kv.Key + " = " + Convert.ToString(kv.Value, Inv));
                    break;
                // Every word after the command goes to AddRoom, the room name included.
                case "addroom": Scenes.AddRoom(a.Skip(1).ToArray()); break;
                // The other players' side: one joins the room with his ping, this client's ping changes, the server
                // drops the connection, another player's client holds a copy of a networked object.
                case "join": PhotonNetwork.StandInPlayerJoin(a[1], new ExitGames.Client.Photon.Hashtable { { "Ping", float.Parse(a[2], Inv) } }); break;
                case "ping": PhotonNetwork.StandInPing = int.Parse(a[1], Inv); break;
                case "drop": PhotonNetwork.StandInDropConnection(); break;
                case "remote":
                    // FindObject throws ArgumentException for an unknown name, which the catch
                    // below reports.
                    GameObject copy = PhotonNetwork.StandInRemoteCopy(FindObject(a[1]));
                    // Nothing is printed when no copy comes back.
                    if (copy != null) Print("remote copy of " + copy.GetComponent<PhotonView>());
                    break;
                case "help": Print(Help); break;
                case "quit": Application.Quit(); break;
                // The usage text follows the message so the reader sees the valid commands.
                default: Print("unknown command: " + a[0] + "\n" + Help); break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is KeyNotFoundException)
        {
            // Only missing arguments, unparsable numbers, bad names and missing keys become "bad
            // command". Any other exception leaves Execute and Run.
            Print("bad command: " + line + " (" + e.Message + ")");
        }
        // The run goes on until EngineLoop reports a requested quit, whichever command caused it.
        return !EngineLoop.QuitRequested;
    }

    public static void Frames(int n)
    {
        // A quit raised during a frame stops the loop early, so the remaining frames are not run.
        for (int i = 0; i < n && !EngineLoop.QuitRequested; i++) EngineLoop.Step();
    }

    /// <summary>
    /// Key names match case-insensitively. An unknown name throws ArgumentException, which Execute
    /// reports as a bad command.
    /// </summary>
    static KeyCode Key(string s) { return (KeyCode)Enum.Parse(typeof(KeyCode), s, true); }

    // An active object by name or the end of its path; a server-list row also by its room's name.
    public static GameObject FindObject(string name)
    {
        // The first active object in SceneObjects order wins. It may match by its own name, by its
        // full path, or by a path ending in "/NAME", so "Panel/OK" picks the OK inside Panel.
        // Failing that, a server-list row is matched by room name, without checking whether it is
        // active.
        GameObject g = EngineLoop.SceneObjects().FirstOrDefault(o => o.activeInHierarchy && (o.name == name || PathOf(o) == name || PathOf(o).EndsWith("/" + name)))
            ?? EngineLoop.All<ServerListElementUI>().Where(r => r.RoomName == name).Select(r => r.gameObject).FirstOrDefault();
        // Execute's catch turns this into a "bad command" line.
        if (g == null) throw new ArgumentException("no active object named " + name);
        return g;
    }

    /// <summary>
    /// Builds the path recursively up to the root, as "GameUI/PauseScreen/ResumeButton".
    /// </summary>
    static string PathOf(GameObject g) { return g.transform.parent == null ? g.name : PathOf(g.transform.parent.gameObject) + "/" + g.name; }

    static T Find<T>(string name) where T : Component
    {
        T c = FindObject(name).GetComponent<T>();
        // Execute reports this as a bad command, naming the missing component type.
        if (c == null) throw new ArgumentException(name + " has no " + typeof(T).Name);
        return c;
    }

    static void Click(string name)
    {
        GameObject g = FindObject(name);
        Button b = g.GetComponent<Button>();
        // Buttons go through Press, which reports whether the press was taken, so a disabled
        // button is only reported.
        if (b != null)
        {
            Handle(() => { if (!b.Press()) Print(name + " is not interactable"); });
            return;
        }
        // Objects without a Button get a click event at their transform's x and y. Each click
        // handler on the object gets the same event data.
        var data = new PointerEventData(EventSystem.current) { position = ScreenPoint(g) };
        IPointerClickHandler[] h = g.GetComponents<IPointerClickHandler>();
        if (h.Length == 0) Print(name + " is not clickable");
        // Each handler runs under Handle on its own, so one that throws does not stop the others.
        foreach (IPointerClickHandler x in h) Handle(() => x.OnPointerClick(data));
    }

    // The event system runs a handler: what it throws is logged, and the frame goes on.
    static void Handle(Action handler)
    {
        // Exceptions are logged into the output instead of ending the command, as the comment
        // above describes.
        try { handler(); }
        catch (Exception e) { Debug.LogException(e); }
    }

    static Vector2 ScreenPoint(GameObject g)
    {
        Vector3 p = g.transform.position;
        // The world x and y are used directly as the screen point, and z is dropped.
        return new Vector2(p.x, p.y);
    }

    static void Pointer(string name, string kind, Vector2? v)
    {
        GameObject g = FindObject(name);
        PointerEventData d;
        // A new press state starts on every "down", and also on a drag or up with no earlier down
        // for that name.
        if (kind == "down" || !pointers.TryGetValue(name, out d))
        {
            d = new PointerEventData(EventSystem.current) { position = v ?? ScreenPoint(g) };
            // pressPosition stays at the press point while position moves with each drag.
            d.pressPosition = d.position;
            pointers[name] = d;
        }
        // A desktop pointer: the mouse is where it presses and drags.
        Input.mousePosition = d.position;
        // Press handlers are called only for "down". A drag or up without a down just starts from
        // a new state.
        if (kind == "down") foreach (IPointerDownHandler h in g.GetComponents<IPointerDownHandler>()) Handle(() => h.OnPointerDown(d));
        if (kind == "drag")
        {
            // The offset is the delta, and positions add up. Down at (100,100) then two "drag NAME
            // 10 0" commands leave position at (120,100) and pressPosition at (100,100).
            d.delta = v.Value;
            d.position += v.Value;
            // The mouse follows the drag, so code that reads Input.mousePosition sees the moved
            // pointer.
            Input.mousePosition = d.position;
            foreach (IDragHandler h in g.GetComponents<IDragHandler>()) Handle(() => h.OnDrag(d));
        }
        if (kind == "up")
        {
            foreach (IPointerUpHandler h in g.GetComponents<IPointerUpHandler>()) Handle(() => h.OnPointerUp(d));
            // Up forgets the state, so the next press on this name starts fresh.
            pointers.Remove(name);
        }
    }

    static void Screens()
    {
        Print("scene " + SceneManager.GetActiveScene().name);
        // The room line appears only online and in a room. It lists each player with master and me
        // marks and its custom properties as key=value.
        if (!PhotonNetwork.offlineMode && PhotonNetwork.inRoom)
            Print("room " + PhotonNetwork.room.Name + ": " + string.Join(", ", PhotonNetwork.playerList.Select(p => p + (p.IsMasterClient ? " master" : "")
                + (p == PhotonNetwork.player ? " me" : "") + string.Concat(p.CustomProperties.Select(kv => " " + kv.Key + "=" + Convert.ToString(kv.Value, Inv))))));
        // Only activated screens and panels are printed, one per line.
        foreach (UIScreen s in EngineLoop.All<UIScreen>()) if (s.ScreenActivated) Print("screen " + s.screenType);
        foreach (UISingleScreenBase s in EngineLoop.All<UISingleScreenBase>()) if (s.ScreenActivated) Print("panel " + s.name);
    }

    static void Texts()
    {
        foreach (Text t in EngineLoop.All<Text>())
            if (t.enabled && !string.IsNullOrEmpty(t.text)) Print("text " + t.name + ": " + t.text.Replace("\n", " / "));
    }

    static void Characters()
    {
        foreach (NetworkScoreCounter s in EngineLoop.All<NetworkScoreCounter>())
            Print(string.Format(Inv, "score player {0} team {1}: score {2} kills {3} deaths {4}", s.playerId, s.teamId, s.score, s.kills, s.deaths));
        // For each radar arrow, the name of its first enabled renderer is taken. Arrows with none
        // are skipped, and the names are sorted so the order is stable from run to run.
        foreach (Radar r in EngineLoop.All<Radar>())
            Print("radar " + r.transform.root.name + ": " + string.Join(", ", r.GetComponentsInChildren<RadarArrow>()
                .Select(a => a.arrowRenderers.FirstOrDefault(x => x.enabled)).Where(x => x != null).Select(x => x.name).OrderBy(x => x)));
        foreach (Radar2 r in EngineLoop.All<Radar2>())
            Print("radar2 " + r.transform.root.name + ": " + string.Join(", ", r.GetComponentsInChildren<MeshFilter>()
                .Where(f => f.sharedMesh != null).Select(f => f.sharedMesh.name).OrderBy(x => x)));
        foreach (CharacterStats c in EngineLoop.All<CharacterStats>())
        {
            NetworkAgent n = c.GetComponent<NetworkAgent>();
            ComponentFinder parts = c.GetComponent<ComponentFinder>();
            WeaponManager wm = c.GetComponent<WeaponManager>();
            // The aim is the weapon platform's yaw when a ComponentFinder exists, else the body's
            // yaw. The weapon number is shown only when the character has weapons.
            Print(string.Format(Inv, "char {0} team {1} health {2:F0}/{3:F0} at {4} aiming {5:F0} bar {6}{7}", c.name,
                n != null ? n.TeamId.ToString(Inv) : "?", c.currentHealth, c.maxHealth, c.transform.position,
                parts != null ? parts.WeaponPlatform().eulerAngles.y : c.transform.eulerAngles.y, c.healthFill != null ? c.healthFill.color.ToString() : "none",
                wm != null && wm.weapons.Length > 0 ? " weapon " + wm.ActiveWeaponNum.ToString(Inv) : ""));
            // Another client's character: what its owner sent (the weapon angles, the active weapon, shooting) and its shield.
            if (n != null && !n.LocalControl)
                Print(string.Format(Inv, "  received from {0}: angles {1:F0}/{2:F0}/{3:F0} weapon {4} shooting {5} shield {6:F2}", n.photonView.owner,
                    n.WpRotAngle, n.BattlePlatformRotationAngle, n.WeaponPlatformRotationAngle, n.ActiveVeaponNum, n.Shooting,
                    ForceField.Find(c) != null ? ForceField.Find(c).Fraction : 0));
        }
        // The camera line is printed only when a main camera exists.
        if (Camera.main != null)
            Print(string.Format(Inv, "camera at {0} facing {1:F0}", Camera.main.transform.position, Camera.main.transform.eulerAngles.y));
    }
}
