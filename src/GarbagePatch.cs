/*
 * Stacks child rigidbodies in a jittered column on wake and drops newly spawned chunks from above
 * with random spin.
 */
using UnityEngine;

public class GarbagePatch : MonoBehaviour {

	public float spawnHeight = 20f;
	public float spawnSpin = 0.3f;
	
	void Awake () {
		int col=0;
		foreach (Rigidbody chunk in gameObject.GetComponentsInChildren<Rigidbody>())
		{
			col++;
			// Height grows by 8 per chunk in child order, so the third chunk sits at y=24 with x
			// and z within ±5.
			chunk.transform.localPosition = new Vector3(Random.Range(-5.0f, 5.0f), col*8, Random.Range(-5.0f, 5.0f));
		}
	}

	public void GiveGarbage(Transform prefab)
	{
		// can't access nested assets from the inspector so, ugly alternative for now.
		Transform chunk;
		chunk = Instantiate(prefab, this.transform);
		chunk.localPosition = spawnHeight*Vector3.up;
		Rigidbody rb = chunk.GetComponent<Rigidbody>();
		rb.isKinematic = false;
		rb.useGravity = true;
		rb.angularVelocity = spawnSpin*new Vector3(Random.Range(-1f,1f),Random.Range(-1f,1f),Random.Range(-1f,1f));
		rb.velocity = -25f*Vector3.up;
		chunk.GetComponent<Collider>().isTrigger = false;
	}
}
