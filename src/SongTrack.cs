/*
 * Tracks the playback position within one track's notations. FindCurrentNotationIndex recomputes
 * the next notation index, and the time until it, from the time manager's clock.
 * GetCurrentNoteOrTabIndex then reads back the index just before that one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Notation = SongParser.Notation;
using Song = SongParser.Song;

[Serializable]
public class SongTrack {

    public int trackIndex;
    public int nextNoteOrTabIndex;
    public float timeUntilNextNote;

    public Song song;
    public List<Notation> notations;

    public SongTrack(List<Notation> newNotations, Song song, int index) {
        this.song = song;
        this.trackIndex = index;
        this.notations = newNotations;
        Debug.Log("Created song track: " + index + " with notations: " + newNotations.Count);
    }

    public bool mainTrack { get { return trackIndex == 0; } }

    public int GetCurrentNoteOrTabIndex() {
        var numNotesOrTabs = song.notations.Count;
        // Current means the one before the next; -1 when it falls outside the song's notation
        // list, not this track's.
        var index = nextNoteOrTabIndex - 1;
        if(index < numNotesOrTabs && index >= 0)
            return index;
        return -1;
    }

    // Updates the next note index during play
    public int FindCurrentNotationIndex() {
        var notationIndex = 0;
        var cumulativeTime = 0f; // time since song start until note time
        var currentTime = SingletonScript<TimeManager>.i.GetTime();
        foreach(var notation in notations) {
            // Picks the first notation whose start is at or after the current time less the fudge
            // amount; for example, durations 1 and 1 at time 1.5 with a small fudge give index 2
            // with 0.5 left.
            if(currentTime - NotePlayer.FUDGE_TIME_AMOUNT <= cumulativeTime) {
                timeUntilNextNote = cumulativeTime - currentTime;
                nextNoteOrTabIndex = notationIndex;
                return notationIndex;
            }
            cumulativeTime += notation.totalTicksTime(song);
            notationIndex++;
        }
        // The time is past every notation's start, so it falls back to index 0 with no wait.
        Debug.LogWarning("Couldn't find current notation for time: " + currentTime + "!");
        timeUntilNextNote = 0;
        nextNoteOrTabIndex = 0;
        return 0;
    }

}
