/*
 * Animates one smoke puff. Start gives it a small random size, a random target size and a random
 * velocity. Update grows it toward the target, fades it once it is large, and destroys it after
 * duration seconds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace e002_ice{

public class SmokeView : GameViewBase {

	public float max = 1f;
	public float magi = 2f;
	public float duration = 1.8f; 
	private Rigidbody2D ri;
	private float time;
	private Vector3 size;
	private Vector3 sizefinal ;
	void Start () {
		time = 0;
		ri = GetComponent<Rigidbody2D>();
		size = new Vector3(Random.Range(0.1f, 0.3f), Random.Range(0.1f, 0.3f));
		sizefinal = Vector3.one*Random.Range(0.8f, 1.5f);
		this.transform.localScale = size;
		int rndxmin = Random.value >0.5f?-1:1;
		int rndxmax =  Random.value >0.5f?-1:1;
		float min = 0f;
		// Each axis gets a speed of up to max times magi with a random sign; with the defaults,
		// that is up to 2 in either direction.
		ri.velocity = new Vector2(Random.Range(min, max)*rndxmin*magi, Random.Range(min, max)*rndxmax*magi);
	}
	void Update () {
		time +=Time.deltaTime;
		Color c = GetComponent<Image> ().color;
		// Fading starts only once the width exceeds 0.4. Alpha falls from 1 at 0.4 s to 0 at 1.4
		// s, because Lerp clamps its t.
		if (this.transform.localScale.x > 0.4f) {
		     c.a = Mathf.Lerp (1, 0, time-0.4f);	
		} 
		GetComponent<Image> ().color = c;
		// Using time*2 means the puff reaches sizefinal after 0.5 s and then stays at that size.
		this.transform.localScale = Vector3.Lerp (size, sizefinal, time*2);

		if (time > duration) {
			Destroy(this.gameObject);
		}
	}
}
}
