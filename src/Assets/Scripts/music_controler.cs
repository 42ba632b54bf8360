/*
 * Runs background music and crossfaded ambience. When a track stops, Update schedules a random
 * next track two to four minutes later, avoiding an immediate repeat. The Ambient methods only set
 * a target clip. Update loads that clip into whichever of two sources is idle, then moves
 * per-source weights toward it over ambient_shift_time and swaps the active source once the fade
 * completes. Both ambient volumes are scaled by a master level that ramps up after level load.
 */
using UnityEngine;

public class music_controler : MonoBehaviour {

	public AudioSource track_audio;

	public AudioClip[] tracks;

	public float max_track_volume = 0.8f;


	public bool play_track_at_awake = false;

	public int cur_track = 0;
	/// <summary>
	/// Compared against in PlayNextTrack so the same track is not picked twice in a row.
	/// </summary>
	private int last_track;

	/// <summary>
	/// True while a next-track time is pending; set when a track ends, cleared when one plays.
	/// </summary>
	public bool next_track_ordered = false;
	public float next_track_time = 0;

	public bool use_ambient = true;
	public bool start_on_awake = false;
	public string start_type = "planes";

	public AudioSource ambient_audio_a;
	public AudioSource ambient_audio_b;

	public AudioClip ambient_air; //air
	public AudioClip ambient_planes; //planes
	public AudioClip ambient_tropical; //tropical
	public AudioClip ambient_shore; //shore
	public AudioClip ambient_dessert; //dessert

	public float max_ambient_volume = 0.5f;
	public float ambient_shift_time = 10;

	private AudioClip ambient_to;
	private AudioSource ambient_audio;

	private bool ambient_shifting = false;
	private float ambient_volume = 0;
	/// <summary>
	/// Crossfade weights for sources a and b, multiplied by ambient_volume to give their actual
	/// volumes.
	/// </summary>
	private float ambient_volume_a;
	private float ambient_volume_b;


	// Use this for initialization
	void Start () {
		if(play_track_at_awake){
			PlaySpecificTrack((int)Mathf.Floor(Random.value*tracks.Length)); //random start track
		}

		track_audio.loop = false;
		track_audio.volume = max_track_volume;
		
		// Overrides the flag cleared by PlaySpecificTrack, so the first automatic change waits 120
		// to 240 s after the start track ends.
		next_track_ordered = true;
		next_track_time = Time.time+120+Random.value*120;

		ambient_audio = ambient_audio_a;

		if(start_on_awake){
			switch(start_type){
			case "air":
				AmbientAir();
				break;
			case "planes":
				AmbientPlanes();
				break;
			case "tropical":
				AmbientTropical();
				break;
			case "shore":
				AmbientShore();
				break;
			case "dessert":
				AmbientDessert();
				break;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {

		//section 1, music muzak
		if(!track_audio.isPlaying || track_audio.clip == null){ //next track
			// Two stages: the first frame after a track ends picks a time, and later frames wait
			// for it.
			if(!next_track_ordered){  
				next_track_time = Time.time+120+Random.value*120; //schedual for 2-4 minutes in the future
				next_track_ordered = true;
			}else if(Time.time > next_track_time){
				PlayNextTrack();
				next_track_ordered = false;
			}

		}

		// Reapplied every frame, so max_track_volume changes take effect at once.
		track_audio.volume = max_track_volume;

		//section 2, ambient airs all around
		if(use_ambient){

			if(ambient_to){

				if(ambient_to != ambient_audio.clip){//shifting ambients

					// First step: the target goes on the idle source and starts playing at
					// whatever weight that source last faded to.
					if(!ambient_shifting){

						if(ambient_audio == ambient_audio_a){

							ambient_audio_b.clip = ambient_to;
							ambient_audio_b.Play();

						}else{

							ambient_audio_a.clip = ambient_to;
							ambient_audio_a.Play();

						}

						ambient_shifting = true;

					}else{ //two digit logic

						// If the target changed again mid-fade, the idle source fades out and is
						// given the new clip once nearly silent; otherwise the normal fade runs
						// below.
						if(ambient_audio == ambient_audio_a && ambient_to != ambient_audio_b.clip || ambient_audio == ambient_audio_b && ambient_to != ambient_audio_a.clip){ //in case we have to audio sources and the new one is not yet set

						if(ambient_audio == ambient_audio_a){
							ambient_volume_b = Mathf.MoveTowards(ambient_volume_b, 0, Time.deltaTime/ambient_shift_time);

							if(ambient_volume_b < 0.01f){
								ambient_audio_b.clip = ambient_to;
								ambient_audio_b.Play();
							}

						}else{
							ambient_volume_a = Mathf.MoveTowards(ambient_volume_a, 0, Time.deltaTime/ambient_shift_time);

							if(ambient_volume_a < 0.01f){
								ambient_audio_a.clip = ambient_to;
								ambient_audio_a.Play();
							}
						}

					}else if(ambient_audio == ambient_audio_a){

						// Active a fades out while b fades in; once both ends are reached b
						// becomes active, and the clip check above then matches.
						ambient_volume_a = Mathf.MoveTowards(ambient_volume_a, 0, Time.deltaTime/ambient_shift_time);
						ambient_volume_b = Mathf.MoveTowards(ambient_volume_b, 1, Time.deltaTime/ambient_shift_time);
						
						if(ambient_volume_a <= 0.01f && ambient_volume_b >= 0.99f){
							if(ambient_audio == ambient_audio_a){
								ambient_audio = ambient_audio_b;
							}else{
								ambient_audio = ambient_audio_a;
							}

							ambient_shifting = false;
						}

					}else{
						ambient_volume_b = Mathf.MoveTowards(ambient_volume_b, 0, Time.deltaTime/ambient_shift_time);
						ambient_volume_a = Mathf.MoveTowards(ambient_volume_a, 1, Time.deltaTime/ambient_shift_time);

						if(ambient_volume_b <= 0.01f && ambient_volume_a >= 0.99f){
							if(ambient_audio == ambient_audio_a){
								ambient_audio = ambient_audio_b;
							}else{
								ambient_audio = ambient_audio_a;
							}

							ambient_shifting = false;
						}
					}

					}	

				}else if(ambient_audio == ambient_audio_a){
					// Target already active: keep its weight moving to full and the other to
					// silent.
					ambient_volume_a = Mathf.MoveTowards(ambient_volume_a, 1, Time.deltaTime/ambient_shift_time);
					ambient_volume_b = Mathf.MoveTowards(ambient_volume_b, 0, Time.deltaTime/ambient_shift_time);

				}else{
					ambient_volume_b = Mathf.MoveTowards(ambient_volume_b, 1, Time.deltaTime/ambient_shift_time);
					ambient_volume_a = Mathf.MoveTowards(ambient_volume_a, 0, Time.deltaTime/ambient_shift_time);
				}
			}



			// (t − 5)/10 climbs 0.1 per second from five seconds after load, capped at
			// max_ambient_volume; at 8 s it is 0.3.
			ambient_volume = Mathf.Min((Time.timeSinceLevelLoad - 5)/10, max_ambient_volume);

			ambient_audio_a.volume = ambient_volume*ambient_volume_a;
			ambient_audio_b.volume = ambient_volume*ambient_volume_b;
		}

	}


	public void PlayNextTrack(){
		// Rerolls up to 100 times while the pick equals the last track; with one track it gives up
		// and repeats it.
		for(int i = 0; cur_track == last_track && i < 100; i++){
			cur_track = (int)Mathf.Floor(Random.value*tracks.Length);
		}

		last_track = cur_track;

		track_audio.clip = tracks[cur_track];
		track_audio.Play();

		next_track_ordered = false;
	}

	public void PlaySpecificTrack(int index){
		cur_track = index;
		// Setting both makes the next random pick avoid this track.
		last_track = index;

		track_audio.clip = tracks[cur_track];
		track_audio.Play();
		
		next_track_ordered = false;
	}



	public void AmbientAir(){
		ambient_to = ambient_air;
	}

	public void AmbientPlanes(){
		ambient_to = ambient_planes;
	}

	public void AmbientTropical(){
		ambient_to = ambient_tropical;
	}

	public void AmbientShore(){
		ambient_to = ambient_shore;
	}

	public void AmbientDessert(){
		ambient_to = ambient_dessert;
	}
}
