using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in engine is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job. Each builds its objects on the stand-in engine as a scene would hold them, sets
/// the public fields as the inspector would, and runs frames.
/// </summary>
public class ScriptTests
{
    private readonly ChuckMainInstance chuck;
    private readonly GameObject player;

    /// <summary>
    /// xUnit makes a new instance for every test, so this Reset clears the objects, coroutines,
    /// invokes and frame count left by the test before.
    /// </summary>
    public ScriptTests()
    {
        Frames.Reset();
        chuck = new GameObject("ChucK").AddComponent<ChuckMainInstance>();
        player = new GameObject("Imitator");
        player.AddComponent<ChuckSubInstance>().chuckMainInstance = chuck;
    }

    private static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
            Frames.Step();
    }

    /// <summary>
    /// Unlike the example's prefabs, this one stays at the origin, but being kinematic it is never
    /// moved.
    /// </summary>
    private static Transform Prefab(string name)
    {
        GameObject prefab = new GameObject(name);
        Rigidbody body = prefab.AddComponent<Rigidbody>();
        body.isKinematic = true;
        body.useGravity = false;
        prefab.AddComponent<Collider>().isTrigger = true;
        prefab.AddComponent<RigidbodyCementer>();
        return prefab.transform;
    }

    private static Transform[] Prefabs() => new[] { Prefab("A"), Prefab("B"), Prefab("C") };

    /// <summary>The garbage scene with prefab B ignored and one empty patch; returns that patch.</summary>
    private Transform GarbageScene()
    {
        // The patch has no chunks, so its childCount counts only the garbage dropped into it.
        Transform garbagePatches = new GameObject("Garbage Patches").transform;
        GameObject patch = new GameObject("Patch");
        patch.transform.parent = garbagePatches;
        patch.AddComponent<GarbagePatch>();
        ConcatSynthGarbageImitate imitate = player.AddComponent<ConcatSynthGarbageImitate>();
        imitate.prefabs = Prefabs();
        imitate.soundFiles = new[] { "a.wav", "b.wav", "c.wav" };
        imitate.ignore = new[] { false, true, false };
        imitate.garbagePatches = garbagePatches;
        return patch.transform;
    }

    [Fact]
    public void GarbageImitateStartsWithTheNonIgnoredSoundsAndAHiddenCopyOfEachPrefab()
    {
        GarbageScene();
        // One frame is needed for Start, which by then must have run the program and made the
        // copies.
        Frames.Step();

        Assert.Contains("[ \"a.wav\" ,  \"c.wav\" ] @=> string sources[];", Assert.Single(chuck.Programs));
        // B is skipped, so the clones are A then C, and the second is hidden.
        Assert.Equal(new[] { "A(Clone)", "C(Clone)" }, new[] { player.transform.GetChild(0).name, player.transform.GetChild(1).name });
        Assert.Equal(2, player.transform.childCount);
        Assert.False(player.transform.GetChild(1).gameObject.activeSelf);
    }

    [Fact]
    public void GarbageImitateShowsOnlyTheMatchedCopyAtItsLoudnessScale()
    {
        GarbageScene();
        Frames.Step();
        // Index 1 counts among the kept prefabs, so it picks C and not B; loudness 0.5 is expected
        // to give scale 0.75.
        chuck.SetInt("matchedBuffer", 1);
        chuck.SetFloat("inputLoudness", 0.5f);
        Frames.Step();

        Assert.False(player.transform.GetChild(0).gameObject.activeSelf);
        Assert.True(player.transform.GetChild(1).gameObject.activeSelf);
        Assert.Equal(0.75f, player.transform.GetChild(1).localScale.x);
    }

    [Fact]
    public void GarbageImitateDropsTheMatchedPrefabAfterPOnAChangeOrAfterOneSecond()
    {
        Transform patch = GarbageScene();
        // For 30 frames, half a second, the match flips every frame and P is never pressed, so
        // nothing may drop.
        for (int i = 0; i < 30; i++)
        {
            chuck.SetInt("matchedBuffer", i % 2);
            Frames.Step();
        }
        Assert.Equal(0, patch.childCount);

        chuck.SetInt("matchedBuffer", 0);
        // P with match 0 broadcasts one event and drops nothing, even a frame later; the change to
        // 1 in the following frame drops C's copy.
        Frames.Step("p");
        Assert.Equal("enableCheckForSilence", Assert.Single(chuck.Events));
        Frames.Step();
        Assert.Equal(0, patch.childCount);

        chuck.SetInt("matchedBuffer", 1);
        Frames.Step();
        Assert.Equal("C(Clone)", patch.GetChild(0).name);

        // With the match unchanged, the second drop must come after 51 frames and by 66, around
        // one second (60 frames) after the first drop.
        Run(50);
        Assert.Equal(1, patch.childCount);
        Run(15);
        Assert.Equal(2, patch.childCount);
    }

    [Fact]
    public void GarbageImitateKeysBroadcastTheirEvents()
    {
        GarbageScene();
        // Each key gets its own frame, so the events must arrive in key order.
        foreach (string key in new[] { "i", "e", "q", "w" })
            Frames.Step(key);

        Assert.Equal(new[] { "intensify", "deintensify", "fadeConcatSynth", "fadeVoice" }, chuck.Events);
    }

    [Fact]
    public void Milestone2AddsTheNonIgnoredSourcesAndShowsTheMatchedCopy()
    {
        ConcatSynthMilestone2 imitate = player.AddComponent<ConcatSynthMilestone2>();
        imitate.prefabs = Prefabs();
        imitate.soundFiles = new[] { "a.wav", "b.wav", "c.wav" };
        imitate.ignore = new[] { false, true, false };
        // The globals are set before the first frame, so the frame that runs Start already sees
        // them.
        chuck.SetInt("matchedBuffer", 1);
        chuck.SetFloat("inputLoudness", 0.2f);
        Frames.Step();

        // Only the addSource lines of the single program are compared, trimmed and in order.
        string[] sources = Assert.Single(chuck.Programs).Split('\n').Select(line => line.Trim()).Where(line => line.Contains("addSource")).ToArray();
        Assert.Equal(new[] { "concat.addSource( me.dir() + \"objectSounds/a.wav\" );", "concat.addSource( me.dir() + \"objectSounds/c.wav\" );" }, sources);
        Assert.False(player.transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal("C(Clone)", player.transform.GetChild(1).name);
        Assert.True(player.transform.GetChild(1).gameObject.activeSelf);
        Assert.Equal(0.6f, player.transform.GetChild(1).localScale.x);
    }

    [Fact]
    public void ConcatSynthTestRunsItsProgramThroughTheSubInstance()
    {
        player.AddComponent<ConcatSynthTest>();
        Frames.Step();

        string program = Assert.Single(chuck.Programs);
        Assert.Equal(3, program.Split('\n').Count(line => line.Contains("concat.addSource")));
        Assert.Contains("concat.addSource( me.dir() + \"aah5.wav\" );", program);
    }

    [Fact]
    public void FadeBackdropFadesOutOnceOnFAndMovesAndFadesInOnQ()
    {
        GameObject backdrop = new GameObject("Backdrop");
        Material material = backdrop.AddComponent<MeshRenderer>().material;
        backdrop.AddComponent<FadeBackdrop>();

        // Counting the key frames, alpha is checked 492 and 512 frames after the first F, about
        // 8.2 and 8.5 seconds; the second F, 251 frames in, checks that F fades out only once.
        Frames.Step("f");
        Run(250);
        Frames.Step("f");
        Run(240);
        Assert.InRange(material.color.a, 0.01f, 0.03f);
        Run(20);
        Assert.InRange(material.color.a, 0f, 0.0025f);

        // Q moves the backdrop to z = -8 in the same frame, then fades it back to near full alpha
        // within 210 frames, or 3.5 seconds.
        Frames.Step("q");
        Assert.Equal(-8f, backdrop.transform.position.z);
        Run(210);
        Assert.InRange(material.color.a, 0.99f, 1f);
    }

    [Fact]
    public void GarbagePatchStacksItsChunksAndDropsGivenGarbage()
    {
        GameObject patch = new GameObject("Patch");
        // The chunks start at y = 0; stacking them at 8, 16 and 24 is the job of GarbagePatch's
        // Awake, which runs inside AddComponent.
        Transform[] chunks = Enumerable.Range(0, 3).Select(i => new GameObject("Chunk").transform).ToArray();
        foreach (Transform chunk in chunks)
        {
            chunk.parent = patch.transform;
            chunk.gameObject.AddComponent<Rigidbody>();
        }
        GarbagePatch garbage = patch.AddComponent<GarbagePatch>();
        Assert.Equal(new[] { 8f, 16f, 24f }, chunks.Select(chunk => chunk.localPosition.y));

        garbage.GiveGarbage(Prefab("A"));
        // The dropped copy is the fourth child, after the three chunks.
        Transform dropped = patch.transform.GetChild(3);
        Rigidbody body = dropped.GetComponent<Rigidbody>();
        Assert.Equal(garbage.spawnHeight, dropped.localPosition.y);
        Assert.False(body.isKinematic);
        Assert.True(body.useGravity);
        // The drop is expected to start at 25 per second downward as a solid, gravity-driven body,
        // unlike the trigger prefab it was copied from.
        Assert.Equal(-25f, body.velocity.y);
        Assert.False(dropped.GetComponent<Collider>().isTrigger);
    }

    [Fact]
    public void RigidbodyCementerFreezesALandedChunkCementTimeAfterItsFirstTouch()
    {
        GameObject chunk = new GameObject("Chunk");
        // Dropped from y = 1, the chunk is stepped until it lands, for at most 60 frames; landing
        // sends OnCollisionEnter in that same frame.
        chunk.transform.localPosition = new Vector3(0, 1, 0);
        Rigidbody body = chunk.AddComponent<Rigidbody>();
        chunk.AddComponent<Collider>();
        chunk.AddComponent<RigidbodyCementer>().cementTime = 2;

        for (int i = 0; i < 60 && chunk.transform.position.y > 0; i++)
            Frames.Step();
        // With cementTime 2, or 120 frames, the chunk is still loose 118 frames after landing and
        // frozen 3 frames later.
        Run(118);
        Assert.False(body.isKinematic);
        Run(3);
        Assert.True(body.isKinematic);
        Assert.False(body.useGravity);
    }
}
