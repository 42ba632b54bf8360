// Shared test base: a fresh engine, fresh data folders and the invariant culture for every test.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable {
	protected readonly string pdp, streaming;

	protected GameTest () {
		// Number text such as "700" or "0.5" is written and parsed in the current culture, so it
		// is fixed here to keep such values the same on every machine.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Engine.Reset();
		// Each test gets its own temporary root, so files one test writes never reach another.
		string root = Path.Combine(Path.GetTempPath(), "homebrew_test_" + Guid.NewGuid().ToString("N"));
		pdp = Path.Combine(root, "persistent");
		streaming = Path.Combine(root, "streaming");
		Directory.CreateDirectory(pdp);
		Directory.CreateDirectory(streaming);
		Engine.SetDataPaths(pdp, streaming);
	}

	// A job that throws fails its test: the engine log may hold no exception thrown through the game's code.
	public void Dispose () {
		// The log is searched before Reset so that this test's own lines are the ones checked.
		string thrown = Engine.log.Find(ThrownByGame);
		Engine.Reset();
		// A folder that cannot be deleted is left behind, so that cleanup never hides the
		// assertion below.
		try { Directory.Delete(Path.GetDirectoryName(pdp), true); } catch (IOException) {}
		// The assertion runs last, so the engine is already reset even when it fails.
		Assert.Null(thrown);
	}
	static bool ThrownByGame (string line) {
		foreach (string frame in line.Split('\n')) {
			string f = frame.Trim();
			// A frame reads like "at hb_wing.FixedUpdate ()". The text between "at " and "(" is
			// "hb_wing.FixedUpdate", and its type part "hb_wing" counts only if the game's
			// assembly (the one holding persistant) defines it.
			if (!f.StartsWith("at ") || f.IndexOf('(') < 0) continue;
			string method = f.Substring(3, f.IndexOf('(') - 3);
			if (method.LastIndexOf('.') > 0 && typeof(persistant).Assembly.GetType(method.Substring(0, method.LastIndexOf('.'))) != null) return true;
		}
		return false;
	}

	// A file shipped in the project, by its path from the repository root.
	public static string ProjectFile (string relative) {
		// The root comes from the test assembly's metadata under the key "ProjectRoot".
		foreach (AssemblyMetadataAttribute a in typeof(GameTest).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
			if (a.Key == "ProjectRoot") return Path.Combine(a.Value, relative);
		throw new InvalidOperationException("the test assembly names no project root");
	}
	public static TextAsset ProjectText (string relative) { return new TextAsset(File.ReadAllText(ProjectFile(relative))); }

	// A scene object with the given components, in the order given.
	public static GameObject Make (string name, params Type[] components) {
		GameObject go = new GameObject(name);
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}
	public static GameObject Child (GameObject parent, string name, params Type[] components) {
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	// A scene object set up while inactive, as the scene file would hold it, then woken (Awake, OnEnable).
	public static GameObject Build (string name, Action<GameObject> setup, GameObject parent = null) {
		GameObject go = new GameObject(name);
		// While the object is inactive, the components added by setup are not woken until
		// SetActive(true), after their fields are set.
		go.SetActive(false);
		if (parent != null) { go.transform.parent = parent.transform; go.transform.localPosition = Vector3.zero; }
		setup(go);
		go.SetActive(true);
		return go;
	}

	// eInput as the scene assigns it: with the key names it reads.
	public static eInput AddInput (GameObject go) {
		eInput input = go.AddComponent<eInput>();
		input.key_strings = ProjectText("src/TextAssets/key_strings.txt");
		return input;
	}

	public static void Hold (string key, float seconds) {
		Engine.SetKey(key, true);
		Engine.Run(seconds);
		Engine.SetKey(key, false);
	}
}
