/*
 * A singleton that places guitar chart highlights for the current note and the next one. Start
 * picks the fretboard and string anchor transforms for the current instrument and caches their
 * world positions by child name. CreateIndicatorForNote maps a note to a string and fret, draws a
 * highlighted string line and, for nonzero frets, adds a marker. SetCurrentNote concludes the four
 * previous indicators and, unless smart fingering hides charts, shows new ones. The display mode
 * controls both the background and whether indicators are created.
 */
using UnityEngine;
using System.Collections.Generic;

using static SongParser;

public class GuitarFingeringManager : SingletonScript<GuitarFingeringManager> {

	public Transform acoutsticFingeringLocations;
	public Transform electricFingeringLocations; 
	public Transform bassFingeringLocations; 

	public Transform acoutsticStringsLocations;
	public Transform electricStringsLocations; 
	public Transform bassStringsLocations; 


	public GameObject guitarBG;

	public Material guitarStringHighlightMat;

	Dictionary<string, Vector3> numberToPosition = new Dictionary<string, Vector3>();

	Dictionary<string, Vector3> guitarStrings = new Dictionary<string, Vector3>();

	public Color highlightColor = Color.yellow;
	public Color stringHighlightColor = Color.yellow;

	public Color nextHighlightColor = Color.yellow;
	public Color nextStringHighlightColor = Color.yellow;

	public GameObject noteMarkerPrefab;

	
	SongParser.Note currentNote;

	public Transform stringIndicatorParent;
	
	GuitarFingeringIndicator currentIndicator;
	GuitarFingeringIndicator currentStringIndicator;
	
	public Transform nextStringIndicatorParent;
	
	GuitarFingeringIndicator nextIndicator;
	GuitarFingeringIndicator nextStringIndicator;

	int displayMode;

	public void Start() {
		Transform fingeringLocations;

		Transform stringLocations;
		switch(SingletonScript<BuildMode>.i.currentInstrument) {
		case BuildMode.Instrument.GuitarElectric:
			stringLocations = electricStringsLocations;
			fingeringLocations = electricFingeringLocations;
			break;
		case BuildMode.Instrument.GuitarBass:
			stringLocations = bassStringsLocations;
			fingeringLocations = bassFingeringLocations;
			break;
		default:
			stringLocations = acoutsticStringsLocations;
			fingeringLocations = acoutsticFingeringLocations;
			break;
		}

		foreach(Transform fingeringLocation in fingeringLocations) {
			// Fret anchors are keyed by their child names, which the lookup below builds as string
			// index followed by fret. Dictionary.Add throws if two children share a name.
			numberToPosition.Add(fingeringLocation.gameObject.name, fingeringLocation.position);
		}

		foreach(Transform stringLocation in stringLocations) {
			// String anchors are keyed as the string index plus "A" or "B" for the two ends of the
			// line.
			guitarStrings.Add(stringLocation.gameObject.name, stringLocation.position);
		}

		guitarBG.GetComponent<Renderer>().material.mainTexture = SingletonScript<BuildMode>.i.guitarBackgroundAsset;
	}

	public void SetDisplayMode(int dm) {
		displayMode = dm;
		// The chart modes are the ones that show the guitar chart; ShowIndicatorForCurrentNote uses
		// the same test.
		bool guitarMustShow = displayMode == SingletonPAGGameScript.DISPLAY_MODE_ALWAYS_CHART || displayMode == SingletonPAGGameScript.DISPLAY_MODE_SMART_FINGERINGS;
		guitarBG.SetActive(guitarMustShow && SingletonScript<BuildMode>.i.CurrentInstrumentGuitarChart());
	}

	public void CreateIndicatorForNote(SongParser.Note n, bool isNextNote) {

		// The position is counted in notes from the instrument's first note.
		int zeroIndexedPositionOnNeck = (n.numericalNote - SingletonScript<BuildMode>.i.CurrentInstrumentFirstNN());

		if(zeroIndexedPositionOnNeck < 0 || zeroIndexedPositionOnNeck > 30) {
			// This only logs a warning; the mapping below still runs.
			NativeCodeManager.LogWarning("Note: " + n.ToString() + " is out of range for guitars!");
		}

		int numFrets = 5;

		int maxStringIndex = 5;
		if(SingletonScript<BuildMode>.i.currentInstrument == BuildMode.Instrument.GuitarBass) {
			maxStringIndex = 3;
		}

		int fretsPerString = 5;

		if(SingletonScript<BuildMode>.i.currentInstrument != BuildMode.Instrument.GuitarBass) {
			// On non-bass instruments, positions above 18 move up by one, so one slot is skipped
			// from there on. Position 19 becomes 20, which is string 4, fret 0.
			if(zeroIndexedPositionOnNeck > 18) {
				zeroIndexedPositionOnNeck++;
			}
		}


		// Each string covers five positions. Position 12 gives string 2, fret 2.
		int stringForThisNote = zeroIndexedPositionOnNeck / fretsPerString;
		int fretForThisNote = zeroIndexedPositionOnNeck % fretsPerString;

		// Notes past the top string stay on it with five frets added. On guitar, position 30
		// becomes 31, which is string 6, fret 1, and then becomes string 5, fret 6.
		if(stringForThisNote > maxStringIndex) {
			stringForThisNote = maxStringIndex;
			fretForThisNote += numFrets;
		}

		

		// These lookups sit outside the try below, so a missing string key throws here.
		Vector3 gsLeft = guitarStrings[stringForThisNote + "A"];
		Vector3 gsRight = guitarStrings[stringForThisNote + "B"];
		float stringRadius = 0.8f;

		Transform relevantParent = isNextNote ? nextStringIndicatorParent : stringIndicatorParent;
		
		GameObject highlightString = Util.CreateLine(gsLeft, gsRight, stringRadius, NoteDrawer.i.blackMat, "HighlightString " + stringForThisNote, null);
		highlightString.transform.parent = relevantParent;
		// This shifts the line one unit along negative z from where CreateLine placed it.
		highlightString.transform.position += new Vector3(0, 0, -1);
		GuitarFingeringStringIndicator stringIndicator = highlightString.AddComponent<GuitarFingeringStringIndicator>();
		stringIndicator.Setup(gsLeft, gsRight, stringRadius);
		stringIndicator.GetComponent<Renderer>().material = guitarStringHighlightMat;
		stringIndicator.GetComponent<Renderer>().material.color = isNextNote ? nextStringHighlightColor : stringHighlightColor;
		
		stringIndicator.note = n;
		             
		// Next-note indicators only get their color; only current-note ones play the pop
		// animation.
		if(isNextNote) {
			nextStringIndicator = stringIndicator;
		} else {
			stringIndicator.GoldBarOverGuitarIndicator();
		currentStringIndicator = stringIndicator;
		}

		// With fret 0 no marker is created, and only the string highlight is shown.
		if(fretForThisNote != 0) {
			try {
			// The key is the string followed by the fret, such as "25". Any exception, including a
			// key that is not found, silently abandons the marker.
			Vector3 indicatorPos = numberToPosition[stringForThisNote + "" + fretForThisNote] + Vector3.forward * -3f;
			
			GameObject noteMarker = GameObject.Instantiate(noteMarkerPrefab, indicatorPos, Quaternion.Euler(0, 180, 0)) as GameObject;
			noteMarker.transform.parent = relevantParent;
			
			GuitarFingeringIndicator indicator = noteMarker.GetComponent<GuitarFingeringIndicator>();
			
			indicator.note = n;
			
			indicator.GetComponent<Renderer>().material.color = isNextNote ? nextHighlightColor : highlightColor;
			
			if(isNextNote) {
				nextIndicator = indicator;
			} else {
				indicator.GoldBarOverGuitarIndicator();
			currentIndicator = indicator;
			}
			} catch {
				
			}
		}

	}

	public void SetCurrentNote(SongParser.Note n) {
		if(currentNote != n) {

			// A rest becomes null, so ShowIndicatorForCurrentNote shows nothing for it.
			if(n.isRest()) {
				n = null; 
			}

			currentNote = n;
						
			// Concluding instead of destroying lets each indicator finish its animation before it
			// removes itself.
			if(currentIndicator != null) {
				currentIndicator.ConcludeYourself();
			}

			if(currentStringIndicator != null) {
				currentStringIndicator.ConcludeYourself();
			}

			if(nextIndicator != null) {
				nextIndicator.ConcludeYourself();
			}
			
			if(nextStringIndicator != null) {
				nextStringIndicator.ConcludeYourself();
			}

			 if(!PAGNotesManager.i.smartFingeringHideCharts) {
				ShowIndicatorForCurrentNote(true);
			}
		}
	}

	public void ShowIndicatorForCurrentNote(bool andNextNote = false) {

		SongParser.Note note = currentNote;


		// This is the same chart-mode test that SetDisplayMode uses for the background.
		bool displayGuitarChart = displayMode == SingletonPAGGameScript.DISPLAY_MODE_SMART_FINGERINGS || displayMode == SingletonPAGGameScript.DISPLAY_MODE_ALWAYS_CHART;

		if(note != null && displayGuitarChart) {
			if(!note.isRest()) {
				CreateIndicatorForNote(note, false);
				
				if(andNextNote) {
					if(note.nextNote != null) {
						if(!note.nextNote.isRest()) {
							// The following note is drawn in the next-note colors under
							// nextStringIndicatorParent.
							CreateIndicatorForNote(note.nextNote, true);
						}
					}
				}
			}
		}
	}
}
