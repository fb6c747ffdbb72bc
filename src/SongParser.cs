using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

// Song text format. A song is a text asset; its file name is the song's filename.
// One item a line; "//" starts a comment; blank lines are skipped. First the header, "key: value":
//   title: Ode to Joy                the title shown (default: the file name)
//   tempo: 120                       quarter notes a minute (default 120)
//   time: 4/4                        beats / beat unit, the unit 1, 2, 4 or 8 (default 4/4)
//   accidentals: normal              normal | sharps | flats: how notes are spelled; normal keeps
//                                    the written spelling and spells transposed notes with sharps
//   categories: Classical, Beginner  comma-separated
//   songpacks: Mega Song Pack        comma-separated
//   defaultSong: true                flags, true or false, false if left out: defaultSong,
//                                    showInALZ, hideInSongList, showHalLeonardLogo, showAlfredLogo,
//                                    showLansaRaLogo, showCysaniaLogo, doubleMeasureBarWidth,
//                                    playIntroClicksAtHalfSpeed
// Then the tracks, each begun by a line "track: notes" or "track: chords". The first track is the
// main one, which is drawn and scored; the others accompany it. The lines after a track line hold
// its tokens, parted by spaces:
//   track: notes
//   2E4 2E4 2F4 2G4 | 2G4 2F4 2E4 2D4 | 3E4 1D4 4D4~ | 2D4 6R |
// A token is a length, then a pitch. The length is in ticks (eighth notes), whole ("3") or a
// fraction ("2/3"), and 2 (a quarter) if left out. A pitch is a letter A-G, then "#" (sharp), "b"
// (flat) or "n" (natural sign shown) if any, then the octave digit (C4 is middle C); "R" is a rest.
// A note ending in "~" is tied to the next note, which has the same pitch. A note's length is one the
// staff draws: 12, 8, 6, 4, 3, 2, 3/2, 1, 3/4, 1/2, or the triplets 8/3, 4/3, 2/3, whose runs add up
// to whole ticks. In a chords track the pitch is a chord name as the chord list knows it ("G",
// "D7"); a name holding "Z" is a rest. "|" is a bar line and stands at the end of a measure.
// Notes are transposed by BuildMode.InstrumentTransposeOnParse, then moved by octaves into the
// instrument's range. A fault throws a FormatException that names the file, the line and the fault.

/// <summary>
/// Songs, their notes and chords, and the parsing of song text.
/// </summary>
public static partial class SongParser {

	public enum ForceAccidentalMode {
		Normal,
		Sharps,
		Flats
	}

	static readonly Rational[] drawableLengths = {
		new Rational(12, 1), new Rational(8, 1), new Rational(6, 1), new Rational(4, 1), new Rational(3, 1),
		new Rational(2, 1), new Rational(3, 2), new Rational(1, 1), new Rational(3, 4), new Rational(1, 2),
		new Rational(8, 3), new Rational(4, 3), new Rational(2, 3)
	};

	/// <summary>
	/// Parses the header and every track; name becomes the song's filename.
	/// </summary>
	public static Song ParseSong(string text, string name) {
		Song song = new Song();
		song.filename = name;
		song.title = name;
		song.text = text;
		string[] lines = text.Split('\n');
		int lineIndex = 0;
		for (; lineIndex < lines.Length; lineIndex++) {
			string line = StripComment(lines[lineIndex]);
			if (line.Length == 0) {
				continue;
			}
			int colon = line.IndexOf(':');
			if (colon < 0) {
				throw Fault(song, lineIndex, "expected \"key: value\", found \"" + line + "\"");
			}
			string key = line.Substring(0, colon).Trim();
			string value = line.Substring(colon + 1).Trim();
			if (key == "track") {
				break;
			}
			ReadHeaderItem(song, lineIndex, key, value);
		}
		song.bodyStart = lineIndex;
		song.originalTempo = song.tempo;
		ParseTracks(song);
		song.LoadHistory();
		return song;
	}

	/// <summary>
	/// Parses the tracks again if the song was marked dirty (with the transposition now set), and
	/// looks up the chords of its chord tracks in the scene's ChordList.
	/// </summary>
	public static void ParseAllTracks(Song song) {
		if (song.dirty) {
			ParseTracks(song);
		}
		foreach (SongTrack track in song.tracks) {
			foreach (Notation notation in track.notations) {
				Tab tab = notation as Tab;
				if (tab == null || tab.isRest()) {
					continue;
				}
				tab.chord = ChordList.i.GetChord(tab.chordName);
				if (tab.chord == null) {
					throw new FormatException(song.filename + ": the chord list has no chord \"" + tab.chordName + "\"");
				}
				tab.chord.CreateNotes();
			}
		}
	}

	static void ReadHeaderItem(Song song, int lineIndex, string key, string value) {
		switch (key) {
			case "title":
				song.title = value;
				break;
			case "tempo":
				if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out song.tempo) || song.tempo <= 0f) {
					throw Fault(song, lineIndex, "tempo \"" + value + "\" is not a positive number");
				}
				break;
			case "time":
				string[] parts = value.Split('/');
				int beats = 0;
				int unit = 0;
				if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), out beats) || !int.TryParse(parts[1].Trim(), out unit)
				    || beats <= 0 || (unit != 1 && unit != 2 && unit != 4 && unit != 8)) {
					throw Fault(song, lineIndex, "time \"" + value + "\" is not beats/unit with a unit of 1, 2, 4 or 8");
				}
				song.beatUnit = unit;
				song.ticksPerMeasure = beats * 8 / unit;
				break;
			case "accidentals":
				if (value == "normal") {
					song.accidentals = ForceAccidentalMode.Normal;
				} else if (value == "sharps") {
					song.accidentals = ForceAccidentalMode.Sharps;
				} else if (value == "flats") {
					song.accidentals = ForceAccidentalMode.Flats;
				} else {
					throw Fault(song, lineIndex, "accidentals \"" + value + "\" is not normal, sharps or flats");
				}
				break;
			case "categories":
				song.categories = SplitList(value);
				break;
			case "songpacks":
				song.songpacks = SplitList(value);
				break;
			case "defaultSong":
				song.defaultSong = ReadFlag(song, lineIndex, key, value);
				break;
			case "showInALZ":
				song.showInALZ = ReadFlag(song, lineIndex, key, value);
				break;
			case "hideInSongList":
				song.hideInSongList = ReadFlag(song, lineIndex, key, value);
				break;
			case "showHalLeonardLogo":
				song.showHalLeonardLogo = ReadFlag(song, lineIndex, key, value);
				break;
			case "showAlfredLogo":
				song.showAlfredLogo = ReadFlag(song, lineIndex, key, value);
				break;
			case "showLansaRaLogo":
				song.showLansaRaLogo = ReadFlag(song, lineIndex, key, value);
				break;
			case "showCysaniaLogo":
				song.showCysaniaLogo = ReadFlag(song, lineIndex, key, value);
				break;
			case "doubleMeasureBarWidth":
				song.doubleMeasureBarWidth = ReadFlag(song, lineIndex, key, value);
				break;
			case "playIntroClicksAtHalfSpeed":
				song.playIntroClicksAtHalfSpeed = ReadFlag(song, lineIndex, key, value);
				break;
			default:
				throw Fault(song, lineIndex, "unknown key \"" + key + "\"");
		}
	}

	static bool ReadFlag(Song song, int lineIndex, string key, string value) {
		if (value == "true") {
			return true;
		}
		if (value == "false") {
			return false;
		}
		throw Fault(song, lineIndex, key + " \"" + value + "\" is not true or false");
	}

	static List<string> SplitList(string value) {
		return value.Split(',').Select(item => item.Trim()).Where(item => item.Length > 0).ToList();
	}

	/// <summary>
	/// Builds the song's tracks, notes, tabs and the values derived from them out of its text.
	/// </summary>
	static void ParseTracks(Song song) {
		int transpose = SingletonScript<BuildMode>.i.InstrumentTransposeOnParse;
		List<List<Notation>> tracks = new List<List<Notation>>();
		TrackReader reader = null;
		string[] lines = song.text.Split('\n');
		int lineIndex = song.bodyStart;
		for (; lineIndex < lines.Length; lineIndex++) {
			string line = StripComment(lines[lineIndex]);
			if (line.Length == 0) {
				continue;
			}
			int colon = line.IndexOf(':');
			if (colon >= 0 && line.Substring(0, colon).Trim() == "track") {
				if (reader != null) {
					reader.Finish(lineIndex - 1);
				}
				string kind = line.Substring(colon + 1).Trim();
				if (kind != "notes" && kind != "chords") {
					throw Fault(song, lineIndex, "track \"" + kind + "\" is not notes or chords");
				}
				reader = new TrackReader(song, kind == "chords", transpose);
				tracks.Add(reader.notations);
				continue;
			}
			foreach (string token in line.Replace("|", " | ").Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)) {
				reader.Read(token, lineIndex);
			}
		}
		if (reader == null) {
			throw Fault(song, lineIndex - 1, "the song has no track");
		}
		reader.Finish(lineIndex - 1);

		song.notations = tracks[0];
		song.notes = song.notations.OfType<Note>().ToList();
		song.tabs = song.notations.OfType<Tab>().ToList();
		song.tracks = new List<SongTrack>();
		for (int index = 0; index < tracks.Count; index++) {
			song.tracks.Add(new SongTrack(tracks[index], song, index));
		}
		song.totalTicks = Rational.zero;
		foreach (Notation notation in song.notations) {
			song.totalTicks += notation.noteTicks;
		}
		List<int> pitches = song.notes.Where(note => !note.isRest()).Select(note => note.numericalNote).ToList();
		song.lowestNote = pitches.Count > 0 ? pitches.Min() : 0;
		song.highestNote = pitches.Count > 0 ? pitches.Max() : 0;
		song.maxNoteCount = song.notes.Count;
		song.originalUserSetTransposeAmount = SingletonScript<BuildMode>.i.UserSettingsTransposeOnParse;
		song.dirty = false;
	}

	/// <summary>
	/// Reads the tokens of one track, linking ties, triplets and next notes as it goes.
	/// </summary>
	class TrackReader {
		public readonly List<Notation> notations = new List<Notation>();
		readonly Song song;
		readonly bool chords;
		readonly int transpose;
		Rational ticks = Rational.zero;
		Note previousNote;
		Note tiedFrom;
		Note tieStart;
		Note tupletStart;
		Rational tupletTicks;

		public TrackReader(Song song, bool chords, int transpose) {
			this.song = song;
			this.chords = chords;
			this.transpose = transpose;
		}

		public void Read(string token, int lineIndex) {
			if (token == "|") {
				if (!ticks.isWhole() || ticks.i % song.ticksPerMeasure != 0) {
					throw Fault(song, lineIndex, "bar line after " + ticks + " ticks is not at the end of a measure of " + song.ticksPerMeasure + " ticks");
				}
				return;
			}
			Notation notation = chords ? ReadTab(token, lineIndex) : ReadNote(token, lineIndex);
			notations.Add(notation);
			ticks += notation.noteTicks;
		}

		public void Finish(int lineIndex) {
			if (notations.Count == 0) {
				throw Fault(song, lineIndex, "a track has no notes");
			}
			if (tiedFrom != null) {
				throw Fault(song, lineIndex, "the last note " + tiedFrom + " is tied to nothing");
			}
			if (tupletStart != null) {
				throw Fault(song, lineIndex, "the triplet from " + tupletStart + " does not add up to whole ticks");
			}
		}

		Tab ReadTab(string token, int lineIndex) {
			int position = 0;
			Rational length;
			try {
				length = ReadTicks(token, ref position);
			} catch (FormatException e) {
				throw Fault(song, lineIndex, e.Message);
			}
			string chordName = token.Substring(position);
			if (length.numerator <= 0 || chordName.Length == 0 || !char.IsLetter(chordName[0])) {
				throw Fault(song, lineIndex, "\"" + token + "\" is not a length and a chord name");
			}
			return new Tab(chordName, length);
		}

		Note ReadNote(string token, int lineIndex) {
			bool tied = token.EndsWith("~");
			Note note;
			try {
				note = Note.CreateNote(tied ? token.Substring(0, token.Length - 1) : token, transpose, false, song.accidentals);
			} catch (FormatException e) {
				throw Fault(song, lineIndex, e.Message);
			}
			if (!drawableLengths.Contains(note.noteTicks)) {
				throw Fault(song, lineIndex, "\"" + token + "\": a note of " + note.noteTicks + " ticks can't be drawn");
			}
			if (previousNote != null) {
				previousNote.nextNote = note;
			}
			previousNote = note;

			if (tiedFrom != null) {
				if (note.isRest() || note.numericalNote != tiedFrom.numericalNote) {
					throw Fault(song, lineIndex, "\"" + token + "\": the tie from " + tiedFrom + " joins two notes of different pitch");
				}
				tiedFrom.tiedNote = note;
				note.isLaterNoteInATie = true;
				tieStart.totalTicks += note.noteTicks;
				note.totalTicks = Rational.zero;
			}
			if (tied && note.isRest()) {
				throw Fault(song, lineIndex, "\"" + token + "\": a rest can't be tied");
			}
			if (tied && tiedFrom == null) {
				tieStart = note;
			}
			tiedFrom = tied ? note : null;

			bool triplet = !note.noteTicks.isWhole() && note.noteTicks.denominator % 3 == 0;
			if (triplet) {
				if (tupletStart == null) {
					tupletStart = note;
					tupletTicks = Rational.zero;
					note.isFirstNoteInTuplet = true;
				}
				tupletTicks += note.noteTicks;
				if (tupletTicks.isWhole()) {
					tupletStart.totalDisplayTicksInTuplet = tupletTicks;
					tupletStart = null;
				}
			} else if (tupletStart != null) {
				throw Fault(song, lineIndex, "\"" + token + "\": the triplet from " + tupletStart + " does not add up to whole ticks");
			}
			return note;
		}
	}

	/// <summary>
	/// Reads a length in ticks at position ("3", "2/3"), 2 if there is none, and moves position past it.
	/// </summary>
	static Rational ReadTicks(string token, ref int position) {
		int start = position;
		while (position < token.Length && (char.IsDigit(token[position]) || token[position] == '/')) {
			position++;
		}
		if (position == start) {
			return new Rational(2, 1);
		}
		string[] parts = token.Substring(start, position - start).Split('/');
		int numerator;
		int denominator = 1;
		if (parts.Length > 2 || !int.TryParse(parts[0], out numerator)
		    || (parts.Length == 2 && (!int.TryParse(parts[1], out denominator) || denominator == 0))) {
			throw new FormatException("\"" + token + "\" has no valid length");
		}
		return new Rational(numerator, denominator);
	}

	static string StripComment(string line) {
		int comment = line.IndexOf("//");
		return (comment >= 0 ? line.Substring(0, comment) : line).Trim();
	}

	static FormatException Fault(Song song, int lineIndex, string fault) {
		return new FormatException("Song " + song.filename + " line " + (lineIndex + 1) + ": " + fault);
	}
}
