using System;
using System.Collections.Generic;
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

    public static void Boot(params string[] args)
    {
        initial ??= new[] { typeof(GameController), typeof(Engine), typeof(Program) }.SelectMany(t => t.Assembly.GetTypes())
            .Where(t => !t.Name.Contains('<') && !t.IsGenericTypeDefinition)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(f => !f.IsLiteral && !f.IsInitOnly).ToDictionary(f => f, f => f.GetValue(null));
        foreach (var (field, value) in initial)
            field.SetValue(null, value == null || value is string || value.GetType().IsValueType ? value : Activator.CreateInstance(value.GetType()));
        PlayerPrefs.DeleteAll();
        Program.Start(args);
    }
}
