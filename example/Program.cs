// The start. It does the Unity editor's part on the stand-in engine of stubs/UnityEngine.cs: builds
// one scene from GameObjects and the project's scripts, with public fields set as the inspector
// would, then runs one frame for each line of standard input, `KEYS [MATCHED [LOUDNESS]]`, and
// prints what that frame shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

// Any argument count other than one leaves scene empty, which fails the check below and ends the
// run with exit code 2.
string scene = args.Length == 1 ? args[0] : "";
if (scene != "garbage" && scene != "milestone2" && scene != "test")
{
    Console.Error.WriteLine("usage: dotnet run --project example -- garbage|milestone2|test < frames");
    return 2;
}

// The sound files, the prefabs and the ignore flags are paired by index, so bottle.wav goes with
// the Bottle prefab.
string[] soundFiles = { "bottle.wav", "can.wav", "bag.wav" };
ChuckMainInstance chuck = new GameObject("ChucK").AddComponent<ChuckMainInstance>();
GameObject player = new GameObject("Imitator");
// AddComponent sends Awake at once, but Start waits for the first Frames.Step, so the public
// fields set after AddComponent here and below are in place by the time Start runs.
player.AddComponent<ChuckSubInstance>().chuckMainInstance = chuck;
// Only the garbage scene fills these; in the other scenes each frame prints just its time and the
// copy on show.
Transform[] patches = new Transform[0];
MeshRenderer backdrop = null;

if (scene == "garbage")
{
    Transform garbagePatches = new GameObject("Garbage Patches").transform;
    patches = new[] { Patch(garbagePatches, -10), Patch(garbagePatches, 10) };
    ConcatSynthGarbageImitate imitate = player.AddComponent<ConcatSynthGarbageImitate>();
    imitate.prefabs = Prefabs();
    imitate.soundFiles = soundFiles;
    // The Can's sound is left out here, while milestone2 leaves none out, since a new bool array
    // is all false.
    imitate.ignore = new[] { false, true, false };
    imitate.garbagePatches = garbagePatches;
    backdrop = new GameObject("Backdrop").AddComponent<MeshRenderer>();
    backdrop.gameObject.AddComponent<FadeBackdrop>();
}
else if (scene == "milestone2")
{
    ConcatSynthMilestone2 imitate = player.AddComponent<ConcatSynthMilestone2>();
    imitate.prefabs = Prefabs();
    imitate.soundFiles = soundFiles;
    imitate.ignore = new bool[soundFiles.Length];
}
else
{
    player.AddComponent<ConcatSynthTest>();
}

string line;
while ((line = Console.In.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length > 1)
        chuck.SetInt("matchedBuffer", int.Parse(words[1]));
    if (words.Length > 2)
        chuck.SetFloat("inputLoudness", float.Parse(words[2], CultureInfo.InvariantCulture));
    // A dot stands for no keys so that MATCHED can still be given; every other character is
    // pressed as its own key, so fq presses f and q in this frame.
    string keys = words.Length > 0 && words[0] != "." ? words[0] : "";

    // The time is read before the frame runs, so the first line shows t=0.000 and the sixty-first
    // shows t=1.000.
    List<string> shown = new List<string> { string.Format(CultureInfo.InvariantCulture, "t={0:0.000}", Time.time) };
    Frames.Step(keys.Select(key => key.ToString()).ToArray());

    // The player's first active child is taken as the copy on show; if no child is active, nothing
    // is printed for it.
    Transform copy = Enumerable.Range(0, player.transform.childCount).Select(player.transform.GetChild).FirstOrDefault(child => child.gameObject.activeSelf);
    if (copy != null)
        shown.Add(string.Format(CultureInfo.InvariantCulture, "shows {0} at scale {1:0.00}", copy.name, copy.localScale.x));
    foreach (Transform patch in patches)
        shown.Add(string.Format("{0}: {1} chunks, {2} cemented", patch.name, patch.childCount, patch.GetComponentsInChildren<Rigidbody>().Count(body => body.isKinematic)));
    if (backdrop != null)
        shown.Add(string.Format(CultureInfo.InvariantCulture, "backdrop z={0:0} alpha={1:0.000}", backdrop.transform.position.z, backdrop.material.color.a));
    Console.WriteLine(string.Join(" | ", shown));
}
return 0;

// A patch at y = 0 holding three chunks, which are in place before its GarbagePatch wakes.
Transform Patch(Transform parent, float x)
{
    GameObject patch = new GameObject(x < 0 ? "left patch" : "right patch");
    patch.transform.parent = parent;
    patch.transform.localPosition = new Vector3(x, 0, 0);
    // Each chunk gets a non-kinematic body with gravity, so Frames.Step moves it from the first
    // frame.
    for (int i = 0; i < 3; i++)
    {
        GameObject chunk = new GameObject("Chunk");
        chunk.transform.parent = patch.transform;
        chunk.AddComponent<Rigidbody>();
        chunk.AddComponent<Collider>();
        chunk.AddComponent<RigidbodyCementer>();
    }
    patch.AddComponent<GarbagePatch>();
    return patch.transform;
}

// Three frozen trigger prefabs, out of the way.
Transform[] Prefabs() => new[] { "Bottle", "Can", "Bag" }.Select(name =>
{
    GameObject prefab = new GameObject(name);
    // Being kinematic, the prefabs are never moved by Frames.Step, so they stay at y = 1000.
    prefab.transform.localPosition = new Vector3(0, 1000, 0);
    Rigidbody body = prefab.AddComponent<Rigidbody>();
    body.isKinematic = true;
    body.useGravity = false;
    prefab.AddComponent<Collider>().isTrigger = true;
    prefab.AddComponent<RigidbodyCementer>();
    return prefab.transform;
}).ToArray();
