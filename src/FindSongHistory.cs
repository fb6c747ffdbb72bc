using UnityEngine;

/// <summary>
/// Which play of a song's history to read.
/// </summary>
public enum FindSongHistory {
	SpecificPlay,
	BestPlay,
	PreviousPlay
}
