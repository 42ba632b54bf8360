// J1, J2: the splash screen and the login screen, in the scenes the start (host/FirstLevels) builds.
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests : GameTest {
	/// <summary>
	/// One frame at 60 fps; holding a key this long gives a single press.
	/// </summary>
	const float frame = 1f / 60f;

	static T Load<T> (string level) where T : Object {
		// The scenes FirstLevels builds read key_strings, so it is registered before every load.
		FirstLevels.Register(ProjectText("src/TextAssets/key_strings.txt"));
		Application.LoadLevel(level);
		Engine.RunFrames(3);
		return Object.FindObjectOfType<T>();
	}
	/// <summary>
	/// A panel counts as shown when it sits within 1 unit of its TweenPosition's from point.
	/// </summary>
	static bool Shown (Transform t) { return Vector3.Distance(t.localPosition, t.GetComponent<TweenPosition>().from) < 1f; }

	[Fact]
	public void J1_SplashLoadsLoginOnReturnAndWhenTheMovieIsOver () {
		splash_screen_controler splash = Load<splash_screen_controler>(FirstLevels.splash);
		Engine.Run(1.5f);
		Assert.True(splash.renderer.enabled);
		Assert.True(splash.movie.isPlaying);
		Hold("return", frame);
		Assert.Equal("login", Application.loadedLevelName);
		// Unity's == null is true for a destroyed object; the level load destroyed the splash.
		Assert.True(splash == null);
		Assert.NotNull(Object.FindObjectOfType<login_controler>());

		// left alone, it waits for the movie to end, then 2 s more
		Application.LoadLevel(FirstLevels.splash);
		Engine.Step();
		// 1 s after load plus the movie plus 1.5 s is still short of the 2 s wait, so splash
		// stays; one more second passes it.
		Engine.Run(1f + FirstLevels.movie_seconds + 1.5f);
		Assert.Equal("splash", Application.loadedLevelName);
		Engine.Run(1f);
		Assert.Equal("login", Application.loadedLevelName);
	}

	[Fact]
	public void J2_ActivationIsRefusedAndAShortNameSendsNothing () {
		login_controler login = Load<login_controler>(FirstLevels.login);
		Assert.True(File.Exists(Path.Combine(pdp, "settings.txt"))); // the persistant object's Awake, at the first start
		Assert.True(Shown(login.activation_panel));
		Assert.False(Shown(login.login_panel));

		// a click on the first key field, then each block typed and Tab to the next
		UICamera.selectedObject = login.key1_input.gameObject;
		// The four blocks go out joined by dashes; after the fourth Tab the focus is back on
		// key1_input.
		foreach (string block in new[] { "1234", "ABCD", "5678", "EFGH" }) {
			Engine.TypeText(block);
			Engine.Step();
			Hold("tab", frame);
		}
		Assert.True(login.key1_input.GetComponent<UIInput>().selected);
		Hold("return", frame);
		Engine.Run(1.5f);
		Assert.Single(LicenceServer.requests);
		Assert.Contains("serial=1234-ABCD-5678-EFGH&", LicenceServer.requests[0]);
		Assert.Contains("&link=0&", LicenceServer.requests[0]);
		Assert.True(Shown(login.wrongactivation_icon));
		Assert.False(Shown(login.activating_icon));
		Assert.False(login.activating);
		Assert.False(File.Exists(Path.Combine(pdp, "bodies.rar")));

		// the login panel's button with a four-letter name
		login.name_input.GetComponent<UIInput>().text = "abcd";
		login.pass_input.GetComponent<UIInput>().text = "secret";
		login.gameObject.SendMessage("Login");
		Engine.Run(0.5f);
		Assert.True(Shown(login.short_name_icon));
		Assert.False(Shown(login.short_pass_icon));
		Assert.Single(LicenceServer.requests);
	}
}
