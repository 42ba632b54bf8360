// The game's first two scenes, splash and login, as the Unity scenes hold them; shared by the start and the tests.
using System.Reflection;
using UnityEngine;

public static class FirstLevels {
	public const string splash = "splash", login = "login";
	public const float movie_seconds = 5f;
	// Panels and icons: shown at their tween's 'from', hidden at its 'to'.
	public static readonly Vector3 shown = Vector3.zero, hidden = new Vector3(0f, 2000f, 0f);

	public static void Register (TextAsset key_strings) {
		Engine.RegisterLevel(splash, BuildSplash);
		Engine.RegisterLevel(login, () => BuildLogin(key_strings));
	}

	static void BuildSplash () {
		GameObject go = new GameObject("splash_screen");
		go.SetActive(false);
		go.AddComponent<MeshRenderer>();
		splash_screen_controler s = go.AddComponent<splash_screen_controler>();
		s.au = go.AddComponent<AudioSource>();
		s.movie = new MovieTexture(movie_seconds);
		s.movie_audio = AudioClip.Create("intro_audio", 0, 1, 44100, false, false);
		s.levelname = login;
		go.SetActive(true);
	}

	// The login camera (tagged GameController, under the UI root) and the live persistant object, which it sends ContineuGame.
	static void BuildLogin (TextAsset key_strings) {
		GameObject pers = new GameObject("persistant");
		pers.SetActive(false);
		pers.tag = "persistant";
		pers.AddComponent<persistant>();
		pers.AddComponent<eInput>().key_strings = key_strings;
		pers.AddComponent<network_controler>();
		pers.AddComponent<world_tutorial_controler>();

		GameObject go = new GameObject("login");
		go.SetActive(false);
		go.tag = "GameController";
		go.transform.parent = new GameObject("UI Root").AddComponent<UIRoot>().transform;
		go.AddComponent<AudioSource>();
		login_controler lc = go.AddComponent<login_controler>();
		lc.persistant_prefab = pers.transform;
		foreach (FieldInfo f in typeof(login_controler).GetFields()) {
			if (f.FieldType != typeof(Transform) || f.GetValue(lc) != null) continue;
			GameObject part = new GameObject(f.Name);
			part.transform.parent = go.transform;
			if (f.Name.EndsWith("_input")) part.AddComponent<UIInput>();
			else if (f.Name.EndsWith("_panel") || f.Name.EndsWith("_icon")) {
				TweenPosition tp = part.AddComponent<TweenPosition>();
				tp.from = shown; tp.to = hidden; tp.enabled = false;
			}
			part.transform.localPosition = part.GetComponent<TweenPosition>() ? hidden : shown;
			f.SetValue(lc, part.transform);
		}
		go.SetActive(true);
		pers.SetActive(true);
	}
}
