using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from clean statics (the game's, the stand-ins' and the example's, as their
/// initializers left them) and empty PlayerPrefs, then boots the game through the example's start.
/// </summary>
public static class Harness
{
    static Dictionary<FieldInfo, object> initial;
    static Dictionary<Obstacle, float> lastX = new Dictionary<Obstacle, float>();

    public static GameController Game => GameController.instance;

    public static void Boot(params string[] args) => Boot(null, args);

    /// <summary>prefs runs after the reset and before the game starts: saved progress, system language.</summary>
    public static void Boot(Action prefs, params string[] args)
    {
        initial ??= new[] { typeof(GameController), typeof(Engine), typeof(Program) }.SelectMany(t => t.Assembly.GetTypes())
            .Where(t => !t.Name.Contains('<') && !t.IsGenericTypeDefinition)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(f => !f.IsLiteral && !f.IsInitOnly).ToDictionary(f => f, f => f.GetValue(null));
        foreach (var (field, value) in initial)
            field.SetValue(null, value == null || value is string || value.GetType().IsValueType ? value : Activator.CreateInstance(value.GetType()));
        PlayerPrefs.DeleteAll();
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        prefs?.Invoke();
        Program.Start(args);
    }

    public static string[] Args(string ab, int seed = 1) =>
        ab == null ? new[] { "--seed", seed.ToString() } : new[] { "--seed", seed.ToString(), "--ab", ab };

    public static Action Level(int level, int stars = 10) => () => {
        PlayerPrefs.SetInt("levelNumber", level);
        PlayerPrefs.SetInt("stars", stars);
    };

    public static void Do(params string[] commands)
    {
        foreach (var c in commands) Assert.Null(Program.Do(c));
    }

    public static Transform[] Find(string name) => UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.gameObject.name == name).ToArray();

    public static Ball[] Balls() => UnityEngine.Object.FindObjectsOfType<Ball>();

    public static int Count(string log, string line) => log.Split(line).Length - 1;

    /// <summary>Console output written while the action runs.</summary>
    public static string Log(Action action)
    {
        var old = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); } finally { Console.SetOut(old); }
        return log.ToString();
    }

    /// <summary>True when some obstacle of the road being crossed may meet the next animal sent now.</summary>
    public static bool TrafficNear()
    {
        var road = Game.roads[0].transform;
        float start = road.position.z - road.localScale.z * 5f;
        var traffic = UnityEngine.Object.FindObjectsOfType<Obstacle>().Select(o => (o, p: o.transform.position))
            .Where(o => o.p.z > start && o.p.z < Game.targets[0]).ToList();
        float lanes = traffic.Select(o => o.p.z).DefaultIfEmpty(Game.targets[0]).Min() - 0.3f;
        float front = Balls().Select(b => b.transform.position.z).Where(z => z < lanes).DefaultIfEmpty(start).Max();
        bool near = false;
        foreach (var (o, p) in traffic) {
            float v = lastX.TryGetValue(o, out var x) ? (p.x - x) / Engine.frameTime : 0f;
            lastX[o] = p.x;
            for (float t = Math.Max(0f, (p.z - front) / 5f - 0.3f); t < (p.z - front) / 5f + 0.2f; t += 0.02f)
                near |= Math.Abs(p.x + v * t) < o.GetComponent<BoxCollider>().size.x / 2f + 0.4f;
        }
        return near;
    }

    /// <summary>Sends the line across the current road, each animal only when the way is clear.</summary>
    public static void Cross(Action eachFrame = null)
    {
        int roads = Game.roads.Count;
        lastX.Clear();
        Input.mousePosition = new Vector3(540f, 960f, 0f);
        for (int frame = 0; Game.roads.Count == roads && !Game.isGameOver; frame++) {
            Assert.True(frame < 3600, "the line did not cross in a minute");
            Input.mouseHeld = !TrafficNear();
            Engine.Step();
            eachFrame?.Invoke();
        }
        Input.mouseHeld = false;
    }

    /// <summary>Crosses every road until the level is complete (or lost).</summary>
    public static void Finish(Action eachFrame = null)
    {
        while (Game.roads.Count > 0 && !Game.isGameOver) Cross(eachFrame);
    }

    /// <summary>Holds until an animal is hit.</summary>
    public static void Crash()
    {
        Input.mouseHeld = true;
        for (int frame = 0; !Game.isGameOver; frame++) {
            Assert.True(frame < 3600, "no animal was hit in a minute");
            Engine.Step();
        }
        Input.mouseHeld = false;
    }
}
