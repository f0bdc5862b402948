using UnityEngine;

public class RigidbodyCementer : MonoBehaviour {

	private bool amCemented = false;

	public float cementTime = 15;

	// very light on performance (seems from quick checks) so no need to turn off when outside FOV
	void OnCollisionEnter(Collision collision)
	{
		if (!amCemented)
		{
			// Only the first contact starts the timer; later hits don't reset it, so freezing
			// comes cementTime seconds after first touch.
			Invoke("BecomeKinematic", cementTime);
			amCemented = true;
		}
	}

	private void BecomeKinematic()
	{
		Rigidbody rb = GetComponent<Rigidbody>();
		rb.isKinematic = true;
		rb.useGravity = false;
	}

}
