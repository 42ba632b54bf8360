/*
 * Tracks the vehicle body's speed and scales a looping sound with it. Above a speed of 1200 it
 * spawns a one-shot sound and a backward-facing effect child, and it removes the effect again
 * below 1100.
 */
using UnityEngine;

public class hb_supersonic : MonoBehaviour {
	public Transform supersonic_object;
	Transform cur_supersonic_object;
	public Transform audio_oneshot_prefab;
	
	public AudioSource audio_loop;
	public AudioClip supersonic_sound;
	public AudioClip speed_loop;

	public float speed_sound_pitch_factor=1;
	public float speed_sound_volume_factor=1;

	private Rigidbody body;
	
// Use this for initialization
	void Start () {
		if(audio_loop && speed_loop){
			audio_loop.clip=speed_loop;
			audio_loop.loop=true;
			audio_loop.pitch=1;
			audio_loop.volume=0;
			audio_loop.Play();
		}
		
		body=transform.parent.parent.rigidbody;
	}
	
	// Update is called once per frame
	void Update () {
		// Speed is the velocity magnitude times 3.36, using the rigidbody_network_smoother's
		// velocity when that component is present. For example, a magnitude of 300 gives 1008, so
		// the loop volume is 0.84 with a factor of 1.
		float speed=body.velocity.magnitude*3.36f;
		if(body.GetComponent<rigidbody_network_smoother>()){
			speed=body.GetComponent<rigidbody_network_smoother>().velocity.magnitude*3.36f;
		}
		if(audio_loop && speed_loop){
			audio_loop.volume=speed/1200*speed_sound_volume_factor;
			audio_loop.pitch=speed/1200*speed_sound_pitch_factor;
		}
		
		// The gap between 1100 and 1200 keeps the effect from flickering when the speed hovers
		// near a single threshold.
		if(cur_supersonic_object==null && speed>1200){
			CreateSupersonic();
		}
		if(cur_supersonic_object!=null && speed<1100){
			DestroyCupersonic();
		}
	}

	void CreateSupersonic () {
		Instantiate(audio_oneshot_prefab);
		cur_supersonic_object=Instantiate(supersonic_object, Vector3.zero, Quaternion.identity) as Transform;
		cur_supersonic_object.parent=transform;
		cur_supersonic_object.localPosition=Vector3.zero;
		cur_supersonic_object.localEulerAngles=new Vector3(0,180,0);
	}

	void DestroyCupersonic () {
		// Unity treats the destroyed object as null afterwards, which lets the 1200 check create a
		// new effect later.
		Destroy(cur_supersonic_object.gameObject);
	}
}
