/*
 * Plays ChucK concatenative synthesis driven directly by the microphone and shows a scaled
 * instance of the prefab whose sound file was matched. InitChuck adds one source per kept sound
 * file and syncs matchedBuffer and inputLoudness. InitObjects instantiates the kept prefabs in the
 * same order, so the synced buffer number indexes myObjects. Update scales and shows that object
 * each frame.
 */
using UnityEngine;

public class ConcatSynthMilestone2 : MonoBehaviour
{
    public Transform[] prefabs;
    public string[] soundFiles;
    public bool[] ignore;

    private ChuckSubInstance myChuck;

    private ChuckIntSyncer myMatchedBuffer;
    private ChuckFloatSyncer myLoudness;

    private Transform[] myObjects;

    void Start ()
    {
        InitChuck();
        InitObjects();
    }

    void InitObjects ()
    {
        int ignoreCount = 0;
        // ignore is indexed by every prefab and sound file position, so it must be at least as
        // long as both arrays.
        for (int i = 0; i < ignore.Length; i++)
        {
            if (ignore[i])
                ignoreCount++;
        }
        myObjects = new Transform[prefabs.Length - ignoreCount];
        int index = 0;
        for (int i = 0; i < prefabs.Length; i++)
        {
            if (!ignore[i])
            {
                myObjects[index] = Instantiate(prefabs[i], transform);
                // Unlike the other setup, this sets world position, so every instance sits at the
                // world origin whatever this transform's placement.
                myObjects[index].position = Vector3.zero;
                myObjects[index].gameObject.SetActive(false);
                index++;
            }
        }
    }

    void InitChuck ()
    {
        myChuck = GetComponent<ChuckSubInstance>();

        // One addSource line is added per kept file, in order, so ChucK buffer k matches
        // myObjects[k]; the result fills {0} below.
        string code = string.Empty;
        for (int i = 0; i < soundFiles.Length; i++)
        {
            if (!ignore[i])
            {
                code +=
                    string.Format(
                        @"concat.addSource( me.dir() + ""objectSounds/{0}"" );
			", soundFiles[i]);
            }
        }

        // The ChucK braces are doubled because the program passes through string.Format. It
        // triggers a plain 500 ms grain every 200 ms from the live mic using 40 MFCCs, and
        // publishes the matched buffer and loudness after each grain.
        myChuck.RunCode(string.Format(@"
			// Let's concatenative-synthesis!
			ConcatSynth concat => dac;

			// 1. Optionally set number of MFCCs to be used in all analysis.
			//    13 is the default. 48 is the maximum. 
			//    We ignore the 0th MFCC, so you are actually using 
			//    one fewer than this.
			40 => concat.mfccCount;

			// 2. Add source sound files.
			{0}
			concat.finalizeSources();
			//concat.enableFuzzyMatching( 4 );

			// 3. Optionally set maxVoices. You won't be able to have 
			//    more than this many grains active at once.
			//    200 is the maximum.
			40 => concat.maxVoices;

			// 4. We match against the input to the concatenator. 
			//    Here let's use the mic, but delayed.
			// adc => Delay d => concat;
			//2::second => d.max => d.delay;

			// Just kidding let's just use the mic.
			adc => concat;

			global int matchedBuffer;
			global float inputLoudness;

			// 5. Trigger grains!
			while( true )
			{{
				// triggerGrain( grain length, ramp up time, ramp down time )
				// concat.triggerFuzzyGrain( 1000::ms, 500::ms, 500::ms );
				concat.triggerGrain( 500::ms, 500::ms, 500::ms );
				/*
				chout <= ""I matched buffer ""
					<= concat.matchedBuffer() 
					<= "" at sample "" 
					<= concat.matchedSample() 
					<= IO.newline();
				*/
				concat.matchedBuffer() => matchedBuffer;
				concat.inputLoudness() => inputLoudness;

				// 100::ms => now;
				200::ms => now;

			}}
		", code));

        myMatchedBuffer = gameObject.AddComponent<ChuckIntSyncer>();
        myMatchedBuffer.SyncInt(myChuck, "matchedBuffer");

        myLoudness = gameObject.AddComponent<ChuckFloatSyncer>();
        myLoudness.SyncFloat(myChuck, "inputLoudness");

    }

    void ShowObject (int which, float size)
    {
        for (int i = 0; i < myObjects.Length; i++)
        {
            myObjects[i].gameObject.SetActive(false);
        }
        myObjects[which].localScale = size * Vector3.one;
        myObjects[which].gameObject.SetActive(true);
    }

    void Update ()
    {
        // Loudness 0 gives scale 0.5 and loudness 1 gives scale 1.0.
        float size = (myLoudness.GetCurrentValue() + 1f) / 2f;
        ShowObject(myMatchedBuffer.GetCurrentValue(), size);
    }
    
}
