using UnityEngine;
using System.Collections;

// This script should be attached to the backdrop mesh

public class FadeBackdrop : MonoBehaviour {

	private MeshRenderer myRenderer;
	/// <summary>
	/// Each fade runs at most once; the flag is set as soon as the key press starts the coroutine,
	/// so later presses are ignored.
	/// </summary>
	private bool haveFadedOut = false;
	private bool haveFadedIn = false;

	void Start ()
	{
		// look for meshRenderer in the bits body, presumably the backdrop unless this gets reorganised
		myRenderer = gameObject.GetComponent<MeshRenderer>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (Input.GetKeyDown(KeyCode.F) && !haveFadedOut)
		{
			StartCoroutine("FadeOut");
			haveFadedOut=true;
		}

		if (Input.GetKeyDown(KeyCode.Q) && !haveFadedIn)
		{
			// move backdrop into position before fading in
			Vector3 updatedPos = transform.position;
			updatedPos.z = -8f;
			transform.position = updatedPos;
			StartCoroutine("FadeIn");
			haveFadedIn=true;
		}
	}

	IEnumerator FadeOut()
	{
		// Steps down by 0.002 per frame, so the fade lasts about 500 frames and its length depends
		// on frame rate.
		for (float alphaLevel=1f; alphaLevel >= 0; alphaLevel -= 0.002f)
		{
			// Reading material gives this renderer its own material instance, so other meshes
			// sharing it are left alone.
			Color currentAlphadColour = myRenderer.material.color;
			currentAlphadColour.a = alphaLevel;
			myRenderer.material.color = currentAlphadColour;
			yield return null;
		}
	}

	IEnumerator FadeIn()
	{
		// Steps up by 0.005 per frame, about 200 frames; float steps may stop just short of
		// exactly 1.
		for (float alphaLevel=0f; alphaLevel<=1f; alphaLevel += 0.005f)
		{
			Color currentAlphadColour = myRenderer.material.color;
			currentAlphadColour.a = alphaLevel;
			myRenderer.material.color = currentAlphadColour;
			yield return null;
		}
	}

}
