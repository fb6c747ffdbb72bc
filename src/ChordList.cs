/*
 * Holds the chord table and per-string fingerings. GetChord returns the first chord with the given
 * name, or null. A fingering's note is built either from its bound string object's name or from
 * the fixed NoteNames.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ChordList : SingletonScript<ChordList>{

    public List<Chord> chords;

    public Chord GetChord(string name) {
        // Every chord's name must be non-null, because Equals is called on it.
        return chords.Find((obj) => obj.name.Equals(name));
    }

    [System.Serializable]
    public class GuitarFingering {
        public int position;
        public string finger;
        public GameObject correctStringObject;
        public SongParser.Note note;

        public void CreateNote(string noteName = null) {
            if (noteName == null) {
                // correctStringObject must be set before a call without a name;
                // SwitchSelectedChord binds it first.
                noteName = correctStringObject.name;
            }
            note = ChordGameManager.GetNoteAt(noteName, position);
        }
    }
    [System.Serializable]
    public class Chord {
        public string name;
        public Texture2D artwork;
        public Texture2D chordFingerArt;
        public GuitarFingering stringELow;
        public GuitarFingering stringA;
        public GuitarFingering stringD;
        public GuitarFingering stringG;
        public GuitarFingering stringB;
        public GuitarFingering stringEHigh;
        private bool hasNotes = false;

        /// <summary>
        /// Paired with AllFingerings by index, low E to high E.
        /// </summary>
        public static string[] NoteNames = new string[]{
            "E2",
            "A2",
            "D3",
            "G3",
            "B3",
            "E4",
            };

        /// <summary>
        /// A new array on each call, ordered low to high like the string bindings in
        /// ChordGameManager.
        /// </summary>
        public GuitarFingering[] AllFingerings() {
            return new GuitarFingering[]{
                stringELow,
                stringA,
                stringD,
                stringG,
                stringB,
                stringEHigh,
            };
        }
        public GuitarFingering[] AllFingeringsHighToLow() {
            return new GuitarFingering[]{
                stringEHigh,
                stringB,
                stringG,
                stringD,
                stringA,
                stringELow,
            };
        }

        public void CreateNotes() {
            // Runs once per Chord instance; a later direct CreateNote call on a fingering still
            // replaces its note.
            if (hasNotes) {
                return;
            }
            hasNotes = true;
            int index = 0;
            foreach (GuitarFingering gf in AllFingerings()) {
                gf.CreateNote(NoteNames[index]);
                index++;
            }
        }
    }
}
