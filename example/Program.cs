// The game's start: it plays the engine's part. It builds the scenes, runs the frames and feeds the
// player's commands, one a line from standard input, then prints what the player would see.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    public static void Main(string[] args)
    {
        Start(args);
        Console.WriteLine(Screen());
        string line;
        while ((line = Console.ReadLine()) != null) {
            if (line.Trim() == "" || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            string answer = Do(line);
            if (answer != null) Console.WriteLine(answer);
            Console.WriteLine(Screen());
        }
        // As the engine does on quit.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// --ab Name,Name turns on ABTestManager.Testing&lt;Name&gt; (the A/B service's cohorts);
    /// --seed N repeats a run. Then the boot scene runs and loads PlayScene.
    /// </summary>
    public static void Start(params string[] args)
    {
        for (int i = 0; i < args.Length; i++) {
            if (args[i] == "--ab") {
                foreach (var name in args[++i].Split(','))
                    (typeof(ABTestManager).GetField("Testing" + name) ?? throw new ArgumentException("no A/B test Testing" + name)).SetValue(null, true);
            } else if (args[i] == "--seed") {
                UnityEngine.Random.InitState(int.Parse(args[++i]));
            }
        }
        Scenes.Register();
        SceneManager.LoadScene("Boot");
        // The boot scene loads at the end of the first frame, PlayScene at the end of the second,
        // and PlayScene starts in the third.
        Engine.Run(3 * Engine.frameTime);
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// One command of the player: hold S, wait S, drag DX DY, type TEXT, call Type.Method [arg].
    /// Answers what went wrong, or null.
    /// </summary>
    public static string Do(string command)
    {
        var words = command.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        var centre = new Vector3(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2, 0f);
        switch (words[0]) {
            case "wait":
                Engine.Run(Number(rest));
                return null;
            case "hold":
                Input.mousePosition = centre;
                Input.mouseHeld = true;
                Engine.Run(Number(rest));
                Input.mouseHeld = false;
                Engine.Step();
                return null;
            case "drag":
                var d = rest.Split(' ');
                Input.mousePosition = centre;
                Input.mouseHeld = true;
                Engine.Step();
                for (int i = 0; i < 10; i++) {
                    Input.mousePosition += new Vector3(Number(d[0]), Number(d[1]), 0f) / 10f;
                    Engine.Step();
                }
                Input.mouseHeld = false;
                Engine.Step();
                return null;
            case "type":
                if (!Scenes.nameField.gameObject.activeInHierarchy) return "the name field is not on screen";
                // The field's change event calls UpdateFarmName.
                Scenes.nameField.text = rest;
                GameController.instance.UpdateFarmName();
                Engine.Step();
                return null;
            case "call":
                var call = rest.Split(' ', 2);
                var shown = Scenes.buttons.Where(b => b.target.GetType().Name + "." + b.method == call[0] && b.button && b.button.gameObject.activeInHierarchy).ToList();
                if (shown.Count == 0) return "no button for " + call[0] + " on screen";
                var (button, target, method) = shown[0];
                if (!button.interactable) return button.name + " is greyed out";
                var m = target.GetType().GetMethod(method);
                m.Invoke(target, call.Length > 1 ? new[] { Convert.ChangeType(call[1], m.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) } : null);
                // Two frames, so that a scene the press loads has started.
                Engine.Run(2 * Engine.frameTime);
                return null;
            default:
                return "commands: hold S, wait S, drag DX DY, type TEXT, call Type.Method [arg]";
        }
    }

    /// <summary>
    /// What the player sees: the open panels, the texts shown, the camera, the progress bars, the buttons
    /// (greyed out ones marked), the farm's pieces and the traffic on the road being crossed.
    /// </summary>
    public static string Screen()
    {
        var sb = new StringBuilder();
        bool Shown(Component c) => c && c.gameObject.activeInHierarchy;
        sb.AppendLine("  screen: " + string.Join(", ", Scenes.canvas.GetComponentsInChildren<RectTransform>()
            .Where(t => t.transform.parent == Scenes.canvas && !t.GetComponent<Behaviour>()).Select(t => t.name)));
        var texts = Object.FindObjectsOfType<Text>().Select(t => (t.name, t.text))
            .Concat(Object.FindObjectsOfType<TextMeshPro>().Select(t => (t.name, t.text)))
            .Concat(Object.FindObjectsOfType<TextMesh>().Select(t => (t.name, t.text)))
            .Where(t => !string.IsNullOrEmpty(t.text)).Select(t => $"{t.name} \"{t.text.Replace("\n", " / ")}\"");
        sb.AppendLine("  texts: " + string.Join(", ", texts));
        sb.AppendLine("  camera at " + GameController.instance.cam.position);
        var bars = Object.FindObjectsOfType<Image>().Where(i => i.fillAmount < 1f).Select(i => $"{i.name} {i.fillAmount * 100:0}%");
        if (bars.Any()) sb.AppendLine("  bars: " + string.Join(", ", bars));
        sb.AppendLine("  buttons: " + string.Join(", ", Scenes.buttons.Where(b => Shown(b.button))
            .Select(b => b.target.GetType().Name + "." + b.method + (b.button.image.sprite ? $" [{b.button.image.sprite.name}]" : "") + (b.button.interactable ? "" : " (greyed out)"))));
        if (Shown(GameController.instance.farmPregameUI.transform))
            sb.AppendLine("  farm: " + string.Join(", ", Object.FindObjectsOfType<FarmUpgrade>().Select(f => f.name)));
        var roads = GameController.instance.roads;
        if (roads.Count > 0 && !GameController.instance.isGameOver) {
            var road = roads[0].transform;
            var traffic = Object.FindObjectsOfType<Obstacle>().Select(o => o.transform)
                .Where(o => o.position.z > road.position.z - road.localScale.z * 5f && o.position.z < GameController.instance.targets[0]
                    && Math.Abs(o.position.x) - o.GetComponent<BoxCollider>().size.x / 2f < 3f)
                .Select(o => $"{o.name.Replace("(Clone)", "")} at x {o.position.x:0.0}");
            sb.AppendLine("  traffic near the path: " + (traffic.Any() ? string.Join(", ", traffic) : "none"));
        }
        return sb.ToString().TrimEnd();
    }
}
