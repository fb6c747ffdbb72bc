/*
 * Ties the on-screen piano keys to the song's current note. Start indexes the child keys by
 * numerical note. SetCurrentNote moves the gold-bar flag from the old note's key to the new one.
 * WrongNoteWasPlayed asks every key to highlight, which only colours the flagged key, and shows
 * the current note's fingering chart.
 */
using UnityEngine;
using System.Collections.Generic;

public class PianoFingeringManager : SingletonScript<PianoFingeringManager> {

	// the parent of all the piano keys so that PFM can traverse them and find notes
	public Transform pianoKeyParent;
	private SongParser.Note currentNote;
	// dictionary from numerical note to PianoKey
	private Dictionary<int,PianoKey> nnToKey = new Dictionary<int, PianoKey>();

	// Use this for initialization
	public void Start () {
		foreach(Transform child in pianoKeyParent) {
			PianoKey pk = child.GetComponent<PianoKey>();
			if (pk != null) {
				// A repeated note keeps the first key found; later keys with that number are only
				// logged.
				if (nnToKey.ContainsKey(pk.note.numericalNote)) {
					Debug.Log("Duplicate note: "+pk.note+" for pk: "+pk.name);
					continue;
				}
				nnToKey.Add(pk.note.numericalNote, pk);
			}
		}
	}

	public void WrongNoteWasPlayed() {
		foreach (PianoKey pk in nnToKey.Values) {
			pk.Highlight();
		}
		if (currentNote != null && currentNote.fingerChart != null) {
			currentNote.fingerChart.gameObject.SetActive(true);
		}
	}

	public void SetDisplayMode(int dm) {
	}

	public void SetCurrentNote(SongParser.Note n) {
		if (currentNote != n) {
			// A rest is stored as null, so no key holds the flag until the next real note.
			if (n.isRest()) {
				n = null;
			}
			if (currentNote != null) {
				ConcludeNote(currentNote);
			}
			currentNote = n;
			if (currentNote != null) {
				StartNote(currentNote);
			}
		}
	}

	public void StartNote(SongParser.Note n) {
		if (nnToKey.ContainsKey(n.numericalNote)) {
			PianoKey pk = nnToKey[n.numericalNote];
			pk.GoldBarOverThisKey();
		}
	}

	public void ConcludeNote(SongParser.Note n) {
		if (nnToKey.ContainsKey(n.numericalNote)) {
			PianoKey pk = nnToKey[n.numericalNote];
			pk.GoldBarLeavesThisKey();
		}
	}
}
