// Stand-in for Chunity, the ChucK audio engine inside Unity, and for the microphone it listens to,
// none of which can run here: no ChucK program runs and nothing sounds. Programs and events are kept
// and printed, and ChucK globals are set by the caller in the microphone's place.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChuckMainInstance : MonoBehaviour
{
    private readonly Dictionary<string, int> ints = new Dictionary<string, int>();
    private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

    /// <summary>The programs given to RunCode, in order.</summary>
    public List<string> Programs { get; } = new List<string>();

    /// <summary>The events broadcast, in order.</summary>
    public List<string> Events { get; } = new List<string>();

    public void RunCode(string code)
    {
        Programs.Add(code);
        Console.WriteLine("[ChucK stand-in] kept a program of {0} lines; it does not run", code.Split('\n').Length);
    }

    public void BroadcastEvent(string name)
    {
        Events.Add(name);
        Console.WriteLine("[ChucK stand-in] event {0}", name);
    }

    public void SetInt(string name, int value) => ints[name] = value;

    public void SetFloat(string name, float value) => floats[name] = value;

    internal int GetInt(string name) => ints.GetValueOrDefault(name);

    internal float GetFloat(string name) => floats.GetValueOrDefault(name);
}

public class ChuckSubInstance : MonoBehaviour
{
    public ChuckMainInstance chuckMainInstance;

    public void RunCode(string code) => chuckMainInstance.RunCode(code);

    public void BroadcastEvent(string name) => chuckMainInstance.BroadcastEvent(name);
}

public class ChuckIntSyncer : MonoBehaviour
{
    private ChuckSubInstance chuck;
    private string global;

    public void SyncInt(ChuckSubInstance chuck, string name)
    {
        this.chuck = chuck;
        global = name;
    }

    /// <summary>The global's value, 0 until it is set.</summary>
    public int GetCurrentValue() => chuck.chuckMainInstance.GetInt(global);
}

public class ChuckFloatSyncer : MonoBehaviour
{
    private ChuckSubInstance chuck;
    private string global;

    public void SyncFloat(ChuckSubInstance chuck, string name)
    {
        this.chuck = chuck;
        global = name;
    }

    /// <summary>The global's value, 0 until it is set.</summary>
    public float GetCurrentValue() => chuck.chuckMainInstance.GetFloat(global);
}
