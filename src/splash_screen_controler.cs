/*
 * Shows a splash movie, then loads the next scene. Start hides the renderer for one frame plus a
 * second, then plays the audio and movie and starts yy. Enter, keypad Enter or Space skip at once.
 * IsDemo picks demolevelname when the "login" level cannot be loaded, else levelname.
 */
using UnityEngine;
using System.Collections;

public class splash_screen_controler : MonoBehaviour {
	
	public MovieTexture movie;
	public AudioClip movie_audio;
	public string levelname;
	public string demolevelname;
	public AudioSource au;
	
	IEnumerator Start () {
		renderer.enabled = false;
		yield return new WaitForEndOfFrame();
		yield return new WaitForSeconds(1f);
		renderer.enabled = true;
		au.PlayOneShot(movie_audio);
		renderer.material.mainTexture = movie;
		movie.Play();
		StartCoroutine("yy");
	}

	void Update () {
		if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Space))
		{
			if(!IsDemo())
			{
				Application.LoadLevel(levelname);
			}
			else
			{
				Application.LoadLevel(demolevelname);
			}
			StopCoroutine("yy");
		}
	}
	
	bool IsDemo()
	{
		return !Application.CanStreamedLevelBeLoaded("login");
	}
	
	/// <summary>
	/// Restarts itself by name at each frame end, so StopCoroutine("yy") in Update can halt it;
	/// once the movie stops playing, it waits 2 seconds and loads.
	/// </summary>
	IEnumerator yy()
	{
		if(!movie.isPlaying)
		{
			yield return new WaitForSeconds(2f);
			if(!IsDemo())
			{
				Application.LoadLevel(levelname);
			}
			else
			{
				Application.LoadLevel(demolevelname);
			}
		}
		yield return new WaitForEndOfFrame();
		StartCoroutine("yy");
	}
}
