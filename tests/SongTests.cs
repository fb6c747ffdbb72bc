using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class SongTests {
	[Fact]
	public void EveryShippedSongLoadsIntoTheCatalogue() {
		new Run().Until(0.1f);
		int files = Directory.GetFiles(Engine.ResourcesPath + "/Songs", "*.txt").Length;
		Assert.Equal(files, SongList.i.GetAllSongs().Count);
		Assert.Same(SongList.i.GetSong("HotCrossBuns"), SongList.i.GetSong("hotcrossbuns"));
		Assert.Equal("Hot Cross Buns", SongList.i.GetSong("HOTCROSSBUNS").title);
		Assert.Contains(SongList.i.GetSong("HotCrossBuns"), SongList.i.songsByCategory["Folk"]);
		Assert.Contains(SongList.i.GetSong("OdeToJoy"), SongList.i.GetSongPack("Mega Song Pack").songs);
		// Loading again, as a change of instrument does, lists each song once in its categories.
		SongList.i.ResetSongs();
		Assert.Single(SongList.i.songsByCategory["Folk"], s => s.filename == "HotCrossBuns");
		// The songs that the conclusions unlock, by their opening notes.
		Assert.Equal("B4 A4 G4 A4 B4 B4 B4", Opening("MaryHadALittleLamb"));
		Assert.Equal("G4 G4 D5 D5 E5 E5 D5", Opening("TwinkleTwinkleLittleStar"));
		Assert.Equal("C4 C4 E4 G4 C5 A4 F4", Opening("On_Top_of_Old_Smokey"));
		Assert.Equal("G4 G4 G4 D4 E4 E4 D4", Opening("Old_MacDonald"));
	}

	static string Opening(string filename) {
		return string.Join(" ", SongList.i.GetSong(filename).notations.Take(7).Select(n => n.NotationName()));
	}

	static TextAsset Song(string name, string text) {
		return new TextAsset(text) { name = name };
	}

	[Fact]
	public void AFaultySongIsReportedByNameAndTheFiltersApply() {
		var run = new Run().Until(0.1f);
		const string notes = "track: notes\n2C4 2D4 2E4 2F4 |\n";
		SongList.i.songs = new[] {
			Song("Broken", "title: Broken\ntrack: notes\n2C4 2Q4 |\n"),
			Song("PublisherSong", "showHalLeonardLogo: true\n" + notes),
			Song("Private", notes),
			Song("Shared", "showInALZ: true\n" + notes)
		};
		BuildMode.i.showOnlyPublicDomainSongs = true;
		SongList.i.ResetSongs();
		Assert.Matches(new Regex("ERROR: .*Broken"), run.Output);
		Assert.Equal(new[] { "Shared" }, SongList.i.GetAllSongs().Select(s => s.filename));
	}

	/// <summary>Calls NotePlayer each frame as the play-along scene's manager does.</summary>
	class PlayAlongDriver : MonoBehaviour {
		void Update() {
			NotePlayer.i.UpdatePlaying();
		}
	}

	[Fact]
	public void NotePlayerPlaysASongInTimeAfterTheCountIn() {
		var run = new Run().Until(0.1f);
		SongParser.Song song = SongList.i.GetSong("HotCrossBuns");
		NotePlayer.i.previewSong = song;
		new GameObject("Driver").AddComponent<PlayAlongDriver>();
		NotePlayer.i.PausePlay(true);
		run.Until(15);
		var lines = run.Output.Split('\n').Where(l => l.Contains("Play: ")).ToList();
		float At(string line) => float.Parse(line.Substring(1, line.IndexOf(']') - 1), System.Globalization.CultureInfo.InvariantCulture);
		// Tempo 100: an eighth-note tick lasts 0.3 s; the count-in is half a measure of clicks two ticks apart.
		var ticks = lines.Where(l => l.Contains("metronomeTick")).Select(At).ToList();
		Assert.Equal(4, ticks.Count);
		Assert.Equal(0.6f, ticks[1] - ticks[0], 1);
		var notes = lines.Where(l => l.Contains("Play: _")).ToList();
		Assert.Equal(song.notations.Count, notes.Count);
		// B4 A4 G4 on the recorder, which sounds an octave above the written note.
		Assert.Contains("_083_", notes[0]);
		Assert.Contains("_081_", notes[1]);
		Assert.Equal(ticks[3] + 0.6f, At(notes[0]), 1);
		Assert.Equal(0.6f, At(notes[1]) - At(notes[0]), 1);
		Assert.Contains("Main track played last note.", run.Output);
		Assert.False(NotePlayer.i.isPlaying());
	}
}
