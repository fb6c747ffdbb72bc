/*
 * Checks what each build does when it starts by running it in the test host for a short span, then
 * reading the log and the GUI controls drawn. The lesson builds load their title scene and ask for
 * their dressing room at once. The play-along build plays its tutorial movie only while the
 * SeenTutorialVideo preference is unset, then opens PAG_Opening, whose buttons each ask for a
 * scene. Presses are timed from Time.time, so each one follows an Until that has moved the run on.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests {
	[Fact]
	public void LessonBuildsShowTheirTitleThenAskForTheirDressingRoom() {
		// A device loads the dressing room straight away: the title shows for its first frame.
		var recorder = new Run().Until(0.05f);
		Assert.Contains("LoadingManager: ReplaceScene TitleiOSRecorder", recorder.Output);
		Assert.Contains(Gui.Controls, c => c.texture == "SplashRecorder");
		Assert.Contains("LoadingManager: ReplaceSceneAsync DressingRoomRecorder", recorder.Output);

		// The guitar lesson build follows the same order as the default recorder build, with its
		// own title, splash and dressing room.
		var guitar = new Run("--build", "GuitarLesson").Until(0.05f);
		Assert.Contains("LoadingManager: ReplaceScene TitleiOSGuitar", guitar.Output);
		Assert.Contains(Gui.Controls, c => c.texture == "SplashGuitar");
		Assert.Contains("LoadingManager: ReplaceSceneAsync DressingRoomGuitar", guitar.Output);
	}

	[Fact]
	public void PlayAlongBuildPlaysTheTutorialOnceThenOpens() {
		var first = new Run("--build", "StandaloneEcho").Until(1);
		Assert.Contains("Movie: PAGTutorial.mp4", first.Output);
		Assert.Equal(1, PlayerPrefs.GetInt("SeenTutorialVideo"));
		Assert.Equal("PAG_Opening", Application.loadedLevelName);

		// Run.In starts from the first run's data, so the SeenTutorialVideo=1 saved there is
		// already set and the movie is skipped.
		var again = Run.In(first.data, "--build", "StandaloneEcho").Until(1);
		Assert.DoesNotContain("Movie:", again.Output);
		Assert.Equal("PAG_Opening", Application.loadedLevelName);
	}

	[Fact]
	public void OpeningButtonsAskForTheirScenes() {
		foreach (string button in new[] { "HotCrossBuns", "JesuJoyOfMansDesire", "DannyBoy" }) {
			// Each button gets a fresh run, with the preference preset so the tutorial is skipped
			// and the opening screen is up by 0.5 s.
			var song = new Run("--build", "StandaloneEcho", "--prefs", "SeenTutorialVideo=1").Until(0.5f);
			song.host.PressAt(button, Time.time);
			song.Until(Time.time + 0.1f);
			Assert.Contains("ReplaceScene EchoGameScene {SongFilename=" + button + "}", song.Output);
		}
		var run = new Run("--build", "StandaloneEcho", "--prefs", "SeenTutorialVideo=1").Until(0.5f);
		// Both are pressed at the same time: the song list replaces the scene, while the
		// instrument list is pushed on top of it.
		run.host.PressAt("SongScroller", Time.time);
		run.host.PressAt("InstrumentSelectionScroller", Time.time);
		run.Until(Time.time + 0.1f);
		Assert.Contains("ReplaceScene SongScroller", run.Output);
		Assert.Contains("PushScene InstrumentSelectionScroller", run.Output);

		// The instrument list has opened; the player comes back to the opening screen.
		LoadingManager.i.ReplaceScene("PAG_Opening", true);
		run.Until(Time.time + 0.1f);

		Assert.DoesNotContain(Gui.Controls, c => c.text == "Development Calibration Tools");
		// The calibration button only appears once this flag is set, and a frame must pass before
		// it can be pressed.
		NativeCodeManager.i.showCheatModeButton = true;
		run.Until(Time.time + 0.1f);
		run.host.PressAt("Development Calibration Tools", Time.time);
		run.Until(Time.time + 0.2f);
		Assert.Contains("ReplaceScene FFTSpectrumTest", run.Output);
	}
}
