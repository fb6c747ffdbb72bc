using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TabGameTests {
	// Frets from the low E string to the high E string ("x" not played), and the open strings' notes.
	static readonly Dictionary<string, string> Fingerings = new Dictionary<string, string> {
		{ "G", "320003" }, { "C", "x32010" }, { "D7", "xx0212" }
	};
	static readonly int[] OpenStrings = { 40, 45, 50, 55, 59, 64 };

	/// <summary>
	/// A chord track as a player strums it: "8C" strikes C and lets it ring for 8 ticks at the tempo, a
	/// "Z" rest is silence, "C?" is C struck by mistake and left after a second. The game waits in its
	/// listening mode and moves on a chord's length after it hears the strum, so each next chord is
	/// struck a second after the last one's length, once the game has come to it.
	/// </summary>
	static string Strums(float tempo, string track) {
		const int rate = Tone.Rate;
		float tick = 60f / tempo / 2;
		var strums = new List<(string chord, float at, float until)>();
		float t = 0;
		foreach (string token in track.Split(' ')) {
			int digits = token.TakeWhile(char.IsDigit).Count();
			string chord = token.Substring(digits).TrimEnd('?');
			float length = token.EndsWith("?") ? 1 : int.Parse(token.Substring(0, digits)) * tick + 1;
			if (chord.Contains("Z")) {
				t += length - 1;
				continue;
			}
			strums.Add((chord, t, t + length));
			t += length;
		}
		var samples = new float[(int)((t + 0.5f) * rate)];
		foreach (var (chord, at, until) in strums) {
			var notes = Fingerings[chord].Select((fret, s) => fret == 'x' ? -1 : OpenStrings[s] + fret - '0').Where(n => n >= 0).ToArray();
			for (int i = (int)(at * rate); i < (int)(until * rate); i++) {
				double s = i / (double)rate - at;
				double ring = Math.Min(1, s / 0.005) * Math.Exp(-s / 1.5) / notes.Length;
				foreach (int n in notes) samples[i] += (float)(ring * Math.Sin(2 * Math.PI * 440 * Math.Pow(2, (n - 69) / 12.0) * s));
			}
		}
		return Tone.WavFile("strums", samples.Select(v => v * 0.5));
	}

	/// <summary>Opens the chord play-along on a song, closing the first-time help as a player would.</summary>
	static Run Play(string song, params string[] more) {
		return new Run(new[] { "--build", "GuitarLesson", "--context", "SongFilename=" + song, "--press", "Next@0.5" }.Concat(more).Append("GuitarTabPAG").ToArray());
	}

	static SongParser.Song Song(string filename) {
		return SongList.i.GetSong(filename);
	}

	static IEnumerable<GameObject> Named(string prefix) {
		return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name.StartsWith(prefix));
	}

	[Fact]
	public void ChordsStrummedInTimeAreMarkedCorrectOneByOneAndTheScoreIsSaved() {
		var run = Play("GTR_L01_065b_Learn_CG", "--mic", Strums(70, "8C 8G 4C 4G 8C") + "@1").Until(1);
		Assert.Contains("Showing 2 tab arts for: Switch Between C and G", run.Output);
		Assert.Equal(new[] { "ChordFingersC", "ChordFingersG" },
			PAGTabsManager.i.chordArtHolder.Cast<Transform>().Select(t => t.GetComponent<Renderer>().material.mainTexture.name));
		Assert.Equal(new[] { "C", "G", "C", "G", "C" },
			PAGTabsManager.i.tabNameDestination.Cast<Transform>().Select(t => t.GetComponent<GuitarTabNameBox>().text.text));
		// The strings are labelled high to low down the staff, and each fret sits on its string's line.
		var labels = Named("Generic3DText").Select(g => g.GetComponent<TextMesh>()).Where(m => char.IsLetter(m.text[0]))
			.OrderBy(m => -m.transform.position.y).Take(6).ToList();
		Assert.Equal("EBGDAE", string.Concat(labels.Select(m => m.text)));
		GameObject cOnA = Named("C position 3 on string: 4").First();
		Assert.Equal("3", cOnA.GetComponent<TextMesh>().text);
		Assert.Equal("A", labels.First(m => Math.Abs(m.transform.position.y - cOnA.transform.position.y) < 0.01f).text);
		Assert.Empty(Named("C position 0 on string: 5"));

		run.Until(5.5f);
		SongParser.Song song = Song("GTR_L01_065b_Learn_CG");
		Assert.True(song.tabs[0].playedCorrectly);
		Assert.False(song.tabs[1].playedCorrectly);
		Assert.Same(song.tabs[1], PitchDetectionManager.i.GetCurrentTab());
		run.Until(21);
		Assert.All(song.tabs, tab => Assert.True(tab.playedCorrectly && !tab.playedIncorrectly));
		Assert.Contains("Saving score to <TabGameFloat-GTR_L01_065b_Learn_CG> with score: 1", run.Output);
		Assert.Contains("LoadingManager: ReplaceScene EchoScoreScene {Song=SongParser+Song, showRecordedStuff=False, Mode=SongMode}", run.Output);
		Assert.DoesNotContain("ERROR", run.Output.Replace("ERROR: Scene 'EchoScoreScene'", ""));
	}

	[Fact]
	public void RestsPassByTimeAndAWrongChordBeforeTheRightOneMarksItsTabWrongKeepingTheBestScore() {
		string riff = "2G 1G 1G 2G 2Z D7? 2C 1C 1C 2C 2Z 2D7 1D7 1D7 2D7 2Z 4G 4Z";
		var run = Play("Riff_01", "--prefs", "TabGameFloat-Riff_01=0.95", "--mic", Strums(80, riff) + "@1").Until(30);
		SongParser.Song song = Song("Riff_01");
		SongParser.Tab wrong = song.tabs[5];
		Assert.Equal("C", wrong.chordName);
		Assert.True(wrong.playedIncorrectly);
		Assert.Equal(12, song.tabs.Count(tab => !tab.isRest() && tab.playedCorrectly && !tab.playedIncorrectly));
		Assert.All(song.tabs.Where(tab => tab.isRest()), tab => Assert.True(tab.playedCorrectly));
		Assert.Contains("corrects=12, percentageCorrect=0.9230769", run.Output);
		Assert.Contains("Saving score to <TabGameFloat-Riff_01> with score: 0.95", run.Output);
	}

	[Fact]
	public void OnAndroidAStrumIsHeardAndTheManualListeningModeRunsWithoutTheDetector() {
		Play("GTR_L01_065b_Learn_CG", "--platform", "Android", "--mic", Strums(70, "8C") + "@1").Until(5.5f);
		Assert.True(Song("GTR_L01_065b_Learn_CG").tabs[0].playedCorrectly);
		var run = Play("GTR_L01_065b_Learn_CG", "--platform", "Android", "--context", "ListeningMode=1").Until(2);
		Assert.DoesNotContain("Exception", run.Output);
	}

	[Fact]
	public void TappingAChordNameOrAChordChartPlaysTheChord() {
		var run = Play("GTR_L01_076_Learn_D7").Until(1);
		run.host.TapOn("TabName(Clone)", 1);
		run.host.TapOn("ChordChart(Clone)", 2);
		run.Until(3);
		string[] lines = run.Output.Split('\n');
		int name = Array.FindIndex(lines, l => l.Contains("Fingering chart box: Tapped note: TabName(Clone)"));
		int chart = Array.FindIndex(lines, l => l.Contains("Fingering chart box tab Tapped note: ChordChart(Clone)"));
		// D7 sounds D3 A3 C4 F#4, the four strings it frets or leaves open.
		foreach (int tap in new[] { name, chart })
			Assert.Equal(new[] { "_050_", "_057_", "_060_", "_066_" }, lines.Skip(tap + 1).Take(4).Select(l => l.Substring(l.IndexOf("Play: ") + 6, 5)));
		Assert.False(NotePlayer.i.isPlaying());

		// Struck again while its last notes are still to come, each strum keeps its own four notes.
		run.host.TapOn("TabName(Clone)", 4);
		run.host.TapOn("TabName(Clone)", 4.2f);
		run.Until(4.7f);
		Assert.Equal(new[] { 4, 4 }, Named("Chord parent: D7").Select(g => g.transform.childCount));
	}

	[Fact]
	public void TheChordGraphShowsPausesAndSwitchesToTheDerivative() {
		NativeCodeManager.DEBUG_MODE = true;
		try {
			var run = Play("GTR_L01_065b_Learn_CG", "--mic", Strums(70, "8C") + "@1", "--press", "Graph@0.8").Until(0.7f);
			Assert.Contains(Gui.Controls, c => c.text == "Tempo: 70.00");
			run.Until(2.5f);
			Assert.DoesNotContain(Gui.Controls, c => c.text == "Tempo: 70.00");
			Assert.Contains(Gui.Controls, c => c.text == "Pause");
			Assert.False(PAGTabsManager.i.chordArtHolder.gameObject.activeSelf);
			Assert.NotEmpty(Named("DataPoint: "));
			Assert.NotEmpty(Named("Amplitude: "));
			// The strum started the chord: a blue marker.
			Assert.Contains(Named("Marker"), m => m.GetComponent<Renderer>().sharedMaterial.color == Color.blue);
			float Loudness() => Named("Amplitude: ").Last().transform.localPosition.y;
			Assert.True(Loudness() < -1);
			run.host.PressAt("Deriv", 2.5f);
			run.Until(3);
			Assert.True(NNGraphDrawer.i.drawDerivative);
			Assert.InRange(Loudness(), -1, 1);
			run.host.PressAt("Pause", 3);
			run.Until(3.2f);
			int drawn = NNGraphDrawer.i.GameObjectCount();
			run.Until(4);
			Assert.Equal(drawn, NNGraphDrawer.i.GameObjectCount());
		} finally {
			NativeCodeManager.DEBUG_MODE = false;
		}
	}

	[Fact]
	public void ALessonSegmentOpensTheSongAndDoneShowsTheResults() {
		var run = new Run("--build", "GuitarLesson", "--mic", Strums(70, "8G") + "@1").Until(0.1f);
		try {
			LoadingManager.i.FindAndRunScene("TabGame-GTR_L01_041_Learn_G", true);
			run.host.PressAt("Next", 0.5f);
			run.Until(5.5f);
			Assert.Equal("GuitarTabPAG", Application.loadedLevelName);
			Assert.Equal("GTR_L01_041_Learn_G", PAGTabsManager.i.currentSong.filename);
			Assert.True(PAGTabsManager.i.currentSong.tabs[0].playedCorrectly);
			run.host.PressAt("Done", 5.5f);
			run.Until(6);
			Assert.Contains(Gui.Controls, c => c.texture == "IconG");
			Assert.Contains(Gui.Controls, c => c.text == "Maybe next time!");
			Assert.Equal(0.2f, PlayerPrefs.GetFloat("TabGameFloat-GTR_L01_041_Learn_G"));
			run.host.PressAt("Continue", 6);
			run.Until(6.2f);
			Assert.Contains("LoadingManager: ReplaceScene EG_L01_060a", run.Output);
		} finally {
			LessonManager.SetLessonIndex(-1);
			LessonManager.EndLessonMode();
		}
	}

	[Fact]
	public void LoopedPlaybackRewindsAndPlaysAgain() {
		var run = Play("GTR_L01_065b_Learn_CG", "--press", "Loop@1", "--press", "Play@1.5").Until(17.5f);
		Assert.Contains("Main track played last note.", run.Output);
		Assert.DoesNotContain("ERROR", run.Output);
		Assert.True(NotePlayer.i.isPlaying());
		float At(string line) => float.Parse(line.Substring(1, line.IndexOf(']') - 1), System.Globalization.CultureInfo.InvariantCulture);
		string[] lines = run.Output.Split('\n');
		float end = At(lines.First(l => l.Contains("Main track played last note.")));
		// After a second and a half the song starts again from its first chord, C.
		Assert.Contains(lines, l => l.Contains("Play: _048_") && Math.Abs(At(l) - (end + 1.5f)) < 0.1f);
	}
}
