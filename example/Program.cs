// The example: plays the host's part for the game's scripts. It builds the scene's objects as a
// scene of this game holds them (boxes only, no art), runs frames, takes typed commands from standard
// input and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

new Host().Run(Console.In, Console.Out);

public class Host
{
    public readonly GameObject Floor = new(), PlayerObject = Box(new Vector3(1f, 2f, 1f));
    public readonly GameManager Manager = new GameObject().AddComponent<GameManager>();
    public readonly UIManager Ui = new GameObject().AddComponent<UIManager>();
    private readonly CanvasGroup background, foreground;
    private readonly Button restartButton, quitButton;
    private readonly Transform settingsContent;
    private readonly InputActionAsset actions = new("Move", "Cancel");
    private bool quit;

    public Host()
    {
        Floor.AddComponent<NavMeshSurface>();
        PlayerObject.AddComponent<Player>();
        PlayerObject.AddComponent<PlayerController>();
        PlayerObject.AddComponent<PlayerInput>().actions = actions;

        var dude = Box(new Vector3(0.5f, 2f, 0.5f));
        dude.AddComponent<Dude>();
        dude.AddComponent<NavMeshAgent>();

        // Two gates side by side span the lane from -5 to 5, each with its label under it.
        var gateRow = new GameObject();
        foreach (var x in new[] { -2.5f, 2.5f })
        {
            var gate = Box(new Vector3(5f, 2f, 1f));
            gate.AddComponent<Gate>();
            gate.transform.parent = gateRow.transform;
            gate.transform.localPosition = new Vector3(x, 0f, 0f);
            Child(gate).AddComponent<TMP_Text>();
        }

        var finish = Box(new Vector3(10f, 2f, 1f));
        finish.tag = "Finish";
        var obstacle = Box(new Vector3(2f, 2f, 1f));
        obstacle.tag = "Obstacle";

        Set(Manager, "floorObject", Floor);
        Set(Manager, "player", PlayerObject.GetComponent<Player>());
        Set(Manager, "dudePrefab", dude);
        Set(Manager, "gatePrefab", gateRow);
        Set(Manager, "finishPrefab", finish);
        Set(Manager, "obstaclePrefabs", new List<GameObject> { obstacle });

        background = Child(Ui.gameObject).AddComponent<CanvasGroup>();
        Child(background.gameObject).AddComponent<Image>();
        foreground = Child(Ui.gameObject).AddComponent<CanvasGroup>();
        Child(foreground.gameObject).AddComponent<TMP_Text>();
        restartButton = Child(foreground.gameObject).AddComponent<Button>();
        quitButton = Child(foreground.gameObject).AddComponent<Button>();
        settingsContent = Child(foreground.gameObject).transform;
        var settingsEntry = new GameObject();
        Child(settingsEntry).AddComponent<TMP_Text>();
        Child(settingsEntry).AddComponent<TMP_InputField>();

        Set(Ui, "backgroundCanvasGroup", background);
        Set(Ui, "foregroundCanvasGroup", foreground);
        Set(Ui, "restartButton", restartButton);
        Set(Ui, "quitButton", quitButton);
        Set(Ui, "settingsContent", settingsContent);
        Set(Ui, "settingsEntryPrefab", settingsEntry);
    }

    /// <summary>
    /// Sets a [SerializeField] as the inspector would.
    /// </summary>
    public static void Set(Component component, string field, object value)
    {
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
    }

    private static GameObject Box(Vector3 size)
    {
        var box = new GameObject();
        box.AddComponent<Collider>().size = size;
        return box;
    }

    private static GameObject Child(GameObject parent)
    {
        var child = new GameObject();
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>
    /// Loads the scene, runs its first frame and reports.
    /// </summary>
    public string Play()
    {
        Application.quitting += () => quit = true;
        Engine.Load(Floor, PlayerObject, Manager.gameObject, Ui.gameObject);
        Engine.Frame();
        return Report();
    }

    public void Run(TextReader input, TextWriter output)
    {
        output.WriteLine(Play());
        for (string line; !quit && (line = input.ReadLine()) != null;)
            output.WriteLine(Command(line));
    }

    /// <summary>
    /// Takes effect at the start of a frame; wait runs frames for that long, the others one frame.
    /// </summary>
    public string Command(string line)
    {
        var frames = 1;
        switch (line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries))
        {
            case ["left"]:
                actions["Move"].Hold(new Vector2(-1f, 0f));
                break;
            case ["right"]:
                actions["Move"].Hold(new Vector2(1f, 0f));
                break;
            case ["straight"]:
                actions["Move"].Hold(new Vector2(0f, 0f));
                break;
            case ["wait", var seconds] when double.TryParse(seconds, CultureInfo.InvariantCulture, out var s) && s >= 0:
                frames = (int)Math.Round(s / Time.deltaTime);
                break;
            case ["cancel"]:
                actions["Cancel"].Press();
                break;
            case ["click", "restart"]:
                if (TakesInput())
                    restartButton.onClick.Invoke();
                break;
            case ["click", "quit"]:
                if (TakesInput())
                    quitButton.onClick.Invoke();
                break;
            case ["type", var number, .. var text] when int.TryParse(number, out var n) && n >= 1 && n <= Entries().Count:
                var field = Entries()[n - 1].GetComponentInChildren<TMP_InputField>();
                if (TakesInput())
                {
                    field.text = text.FirstOrDefault() ?? "";
                    field.onEndEdit.Invoke(field.text);
                }
                break;
            default:
                return "Unknown command: " + line;
        }

        for (var i = 0; i < frames && !quit; i++)
            Engine.Frame();

        return Report();
    }

    /// <summary>
    /// The end screens' buttons and fields are reached only through a group that takes input.
    /// </summary>
    private bool TakesInput() => foreground.interactable && foreground.blocksRaycasts;

    private List<Transform> Entries() => settingsContent.Cast<Transform>().ToList();

    public string Report()
    {
        var player = PlayerObject.transform.position;
        var report = new StringBuilder(FormattableString.Invariant(
            $"t={Time.time:0.00} player={player} dudes={Object.FindObjectsOfType<Dude>().Length}"));

        var nextRow = Object.FindObjectsOfType<Gate>()
            .Where(gate => gate.transform.position.z > player.z)
            .GroupBy(gate => gate.transform.parent)
            .MinBy(row => row.Key.position.z);
        if (nextRow != null)
            report.Append(" gates: " + string.Join(" | ", nextRow.OrderBy(gate => gate.transform.position.x)
                .Select(gate => gate.GetComponentInChildren<TMP_Text>().text)));

        if (background.alpha > 0f)
        {
            report.Append(FormattableString.Invariant($"\nscreen {background.alpha:0.00}/{foreground.alpha:0.00}"));
            report.Append($" background {background.GetComponentInChildren<Image>().color}\n");
            report.Append(foreground.GetComponentInChildren<TMP_Text>().text);
            var entries = Entries();
            for (var i = 0; i < entries.Count; i++)
                report.Append($"\n{i + 1}. {entries[i].GetComponentInChildren<TMP_Text>().text}: " +
                              entries[i].GetComponentInChildren<TMP_InputField>().text);
        }

        return report.ToString();
    }
}
