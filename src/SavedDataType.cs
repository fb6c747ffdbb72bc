using UnityEngine;

/// <summary>
/// Kinds of record in a song's history file; the name begins each record's key.
/// </summary>
public enum SavedDataType {
	Score,
	NoteScore,
	Date,
	TimeOfDay,
	TimePlayed,
	PlayerQuit,
	InstrumentName,
	BeatSong,
	TotalNotes
}
