// The start: plays the Unity player's part (loads the first scene, runs frames, feeds input, shows the log).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;

static class Program {
	/// <summary>
	/// One frame is 1/60 s of game time. The run ends at 120 game seconds at most, or 2 game
	/// seconds after standard input closes and every line has been used.
	/// </summary>
	const float frame = 1f / 60f, max_game_seconds = 120f, after_input_seconds = 2f;
	/// <summary>
	/// At most one input line is taken per 6 frames, which is one per 0.1 s of game time.
	/// </summary>
	const int frames_per_line = 6;

	static void Main () {
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		string root = typeof(Program).Assembly.GetCustomAttribute<AssemblyMetadataAttribute>().Value;
		string pdp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Homebrew");
		Directory.CreateDirectory(pdp);
		Engine.SetDataPaths(pdp, Path.Combine(root, "src", "StreamingAssets"));
		Engine.Logged += Console.WriteLine;
		FirstLevels.Register(new TextAsset(File.ReadAllText(Path.Combine(root, "src", "TextAssets", "key_strings.txt"))));

		ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
		bool input_ended = false;
		// Reads standard input on a background thread so the frame loop never waits on the
		// console. input_ended is set once ReadLine returns null, and the thread does not keep the
		// process alive.
		new Thread(() => { string l; while ((l = Console.In.ReadLine()) != null) lines.Enqueue(l); input_ended = true; }) { IsBackground = true }.Start();

		Application.LoadLevel(FirstLevels.splash);
		Stopwatch clock = Stopwatch.StartNew();
		Dictionary<string, string> screen = new Dictionary<string, string>();
		float end_time = max_game_seconds;
		string held = null;
		for (int n = 0; !Engine.quitRequested && Time.time < end_time; n++) {
			string line;
			// Lines are taken on frames 5, 11, 17 and so on, where (n + 1) % 6 is 0.
			if ((n + 1) % frames_per_line == 0 && lines.TryDequeue(out line)) {
				// An empty line presses Return, 'key x' presses key x, 'click name' clicks an
				// object, and any other line is typed as text.
				if (line == "") held = "return";
				else if (line.StartsWith("key ")) held = line.Substring(4);
				else if (line.StartsWith("click ")) Click(line.Substring(6));
				else Engine.TypeText(line);
				// The key is down for exactly this one Step and is released right after it.
				if (held != null) Engine.SetKey(held, true);
			}
			Engine.Step(frame);
			if (held != null) { Engine.SetKey(held, false); held = null; }
			Show(screen);
			// Moves the end once, because end_time then differs from 120. Input ending at
			// Time.time 7.3 gives an end at 9.3.
			if (input_ended && lines.IsEmpty && end_time == max_game_seconds) end_time = Math.Min(max_game_seconds, Time.time + after_input_seconds);
			// Sleeps for as many milliseconds as Time.realtimeSinceStartup is ahead of the
			// stopwatch, if it is ahead at all.
			int ahead = (int)(Time.realtimeSinceStartup * 1000f - clock.ElapsedMilliseconds);
			if (ahead > 0) Thread.Sleep(ahead);
		}
		Console.WriteLine(Engine.quitRequested ? "quit" : Time.time >= max_game_seconds ? "time is up" : "end of input");
	}

	// A click on the named object: NGUI gives it the focus and sends it OnClick.
	static void Click (string name) {
		GameObject go = GameObject.Find(name);
		// An unknown name is reported and the line is otherwise ignored.
		if (go == null) { Console.WriteLine("no object named " + name); return; }
		UICamera.selectedObject = go;
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}

	// What the screen shows, as text: the NGUI panels in view and the text of each input.
	static void Show (Dictionary<string, string> screen) {
		Dictionary<string, string> now = new Dictionary<string, string>();
		foreach (TweenPosition t in UnityEngine.Object.FindObjectsOfType<TweenPosition>())
			now[t.name] = Vector3.Distance(t.transform.localPosition, t.from) < 1f ? "shown" : "hidden";
		foreach (UIInput i in UnityEngine.Object.FindObjectsOfType<UIInput>()) now[i.name] = "\"" + i.text + "\"" + (i.selected ? " (selected)" : "");
		foreach (KeyValuePair<string, string> kv in now) {
			string was;
			// A new entry prints only if it is not hidden and not an empty input. A known entry
			// prints when its value has changed. Entries that disappear print nothing.
			if (!screen.TryGetValue(kv.Key, out was) ? kv.Value != "hidden" && kv.Value != "\"\"" : was != kv.Value)
				Console.WriteLine("[screen] " + kv.Key + ": " + kv.Value);
		}
		screen.Clear();
		foreach (KeyValuePair<string, string> kv in now) screen[kv.Key] = kv.Value;
	}
}
