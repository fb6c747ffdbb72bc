/*
 * Renders a parsed song as staff notation and tracks the note currently being played or sung.
 * LayoutNotes clears the old drawing, prepares the song and picks one or two measures per line. It
 * then calls LayoutLine once per staff line, and each call draws the staff, bars and clef and
 * passes every note to DrawNote. DrawNote instantiates the note or rest art with its accidental,
 * dot, tie, ledger lines and tuplet bracket, then notifies the registered NotePlaced callbacks.
 * UpdateStaffPosition runs separately: it moves the gold bar and forwards the current note either
 * to a guitar or piano fingering manager or to the note's finger chart.
 */
using UnityEngine;
using System.Collections.Generic;

public class NoteDrawer : MusicDrawerSingleton
{
	public delegate void NotePlaced(float x, float y, SongParser.Note note);

	/// <summary>
	/// Indexed by the prefabIndex chosen from a note's tick value in DrawNote; restPrefabs uses the
	/// same indices.
	/// </summary>
	public GameObject[] notePrefabs;
	public GameObject[] restPrefabs;
	public GameObject eighthNoteFlippedFlag;
	public GameObject sixteenthNoteFlippedFlag;
	public GameObject sharpPrefab;
	public GameObject flatPrefab;
	public GameObject naturalPrefab;
	public GameObject dotPrefab;
	public GameObject tiePrefab;
	public GameObject tupletBarPrefab;
	public GameObject tupletNumberPrefab;
	public float tuplet3OffsetY;
	public float extraTupletWidth;
	public float tieMultiplier = 1f;
	public Vector2 tieOffset = new Vector2(0f,0f);
	public Vector2 tupletOffset = new Vector2(0f,0f);
	public float accidentalXOffset = -1f;
	public float accidentalYOffset = -.3f;
	public float noteDotXOffset = 1f;
	public float noteDotYOffset = -.3f;
	public float dotScale = 1f;
	public float ledgerLineLength = 1f;

	public GameObject trebleClefPrefab;
	public Vector3 trebleG4ClefOffset;
	public GameObject treble8VAClefPrefab;
	public Vector3 treble8VAG4ClefOffset;
	public GameObject bassClefPrefab;
	public Vector3 bassF3ClefOffset;
	public GameObject altoClefPrefab;
	public Vector3 altoC4ClefOffset;
	
	/// <summary>
	/// Each callback gets the note's x, the y of the top staff line, and the note, once per drawn
	/// non-rest note.
	/// </summary>
	public List<NotePlaced> noteNotifiers = new List<NotePlaced>();

	/// <summary>
	/// Finger chart currently highlighted, kept so the highlight only changes when the current
	/// note's chart differs.
	/// </summary>
	FingeringChartBox currentFingerChart;
	public void UpdateStaffPosition(float distance)
	{
		UpdateGoldBarPosition(distance);
		
		SongParser.Note currentNote = null;
		SongParser.Song song = SingletonPAGGameScript.parentInstance.currentSong;

		// During playback the current note comes from track 0's index, and an index outside the
		// note list draws nothing further; otherwise the pitch detector supplies the note.
		if (SingletonScript<NotePlayer>.i.isPlaying ()) {
			int index = song.tracks[0].GetCurrentNoteOrTabIndex ();
			if (index < 0 || index >= song.notes.Count) {
				return;
			}
			currentNote = song.notes [index];
		} else {
			currentNote = SingletonScript<PitchDetectionManager>.i.GetCurrentNote ();
		}
		
		if(currentNote == null)
		{
			return;
		}
		
		if (SingletonScript<BuildMode>.i.CurrentInstrumentGuitarChart ()) {
			// Once more than 95% of the note's duration has been played correctly, the fingering
			// display moves ahead to the next note.
			if(currentNote.nextNote != null && SingletonScript<PitchDetectionManager>.i.GetProportionDurationCorrect() > .95f)
			{
				PAGNotesManager.i.guitarFingeringManager.SetCurrentNote(currentNote.nextNote);
			}else{
				PAGNotesManager.i.guitarFingeringManager.SetCurrentNote(currentNote);
			}
		} else if (SingletonScript<BuildMode>.i.UsesKeyboard ()) {
			if(currentNote.nextNote != null && SingletonScript<PitchDetectionManager>.i.GetProportionDurationCorrect() > .95f)
			{
				PAGNotesManager.i.pianoFingeringManager.SetCurrentNote(currentNote.nextNote);
			}else{
				PAGNotesManager.i.pianoFingeringManager.SetCurrentNote(currentNote);
			}
		}
		else{
			
			// Leaves the old chart before entering the new one, so at most one chart is
			// highlighted at a time.
			if (currentFingerChart != currentNote.fingerChart) {
				if (currentFingerChart != null) {
					currentFingerChart.GoldBarLeavesBox ();
				}
				currentFingerChart = currentNote.fingerChart;
				if (currentFingerChart != null) {
					currentFingerChart.GoldBarOverBox ();
				}
			}
		}
	}

	public static bool FlippedYDir(SongParser.Note n)
	{
		// Fallback when the stem direction is unset: returns true for staff positions below 24.
		// Otherwise only ForceDown counts as flipped.
		if (n.stemDir == SongParser.Note.StemDirection.None) {
			Debug.LogError("Stem direction should have been set by now " + n.CurrentClefStaffPosition() );
			return n.CurrentClefStaffPosition() < 24;	
		}
		return n.stemDir == SongParser.Note.StemDirection.ForceDown;
	}
	
	public void DrawNote(SongParser.Note n, float x, int notePositionOnStaff, bool flip, float barYTop)
	{
		// Each staff position step is half a space, so lines and spaces alternate; e.g. position
		// -4 with staffSpaceWidth 1 and barYTop 10 gives y = 8.
		float noteY = notePositionOnStaff * staffSpaceWidth / 2f + barYTop;
		Vector3 startPoint = new Vector3(noteStartingPoint.x + x, noteY, noteStartingPoint.z - .1f);
		GameObject g = null;
		int prefabIndex = -1;
		// Several tick values share art: 4/3 uses the same prefab as 2, 8/3 the same as 4, and 3/4
		// the same as 1/2.
		if (n.noteTicks == new Rational(12, 1)) {
			prefabIndex = 0;
		} else if (n.noteTicks == new Rational(8, 1)) {
			prefabIndex = 1;
		} else if (n.noteTicks == new Rational(6, 1)) {
			prefabIndex = 2;
		} else if (n.noteTicks == new Rational(4, 1)) {
			prefabIndex = 3;
		} else if (n.noteTicks == new Rational(3, 1)) {
			prefabIndex = 4;
		} else if (n.noteTicks == new Rational(2, 1)) {
			prefabIndex = 5;
		} else if (n.noteTicks == new Rational(4, 3)) {
			prefabIndex = 5;
		} else if (n.noteTicks == new Rational(3, 2)) {
			prefabIndex = 6;
		} else if (n.noteTicks == new Rational(1, 1)) {
			prefabIndex = 7;
		} else if (n.noteTicks == new Rational(2, 3)) {
			prefabIndex = 8;
		} else if (n.noteTicks == new Rational(3, 4)) {
			prefabIndex = 9;
		} else if (n.noteTicks == new Rational(1, 2)) {
			prefabIndex = 9;	
		} else if (n.noteTicks == new Rational(8, 3)) {
			prefabIndex = 3;	
		} 
		
		if (n.isRest()) {
			g = restPrefabs[prefabIndex];
			// A missing prefab logs a warning and returns before anything is instantiated, so
			// n.gameObject stays unchanged.
			if (g == null) {
					NativeCodeManager.LogWarning("No REST prefab available with " + n.noteTicks + " beats, and note: " + n.ToString());
					return;
			}
		} else {
			g = notePrefabs[prefabIndex];
			if (g == null) {
					NativeCodeManager.LogWarning("No note prefab available with " + n.noteTicks + " beats, and note: " + n.ToString());
					return;
			}
			
			// Flipped eighth and sixteenth notes swap in separate art rather than relying only on
			// the mirrored scale.
			if (n.usesEighthNoteArt() && flip) {
				g = eighthNoteFlippedFlag;	
			}
			if (n.isSixteenthNote() && flip) {
				g = sixteenthNoteFlippedFlag;	
			}
		}
		
		GameObject gameObject = Instantiate(g, startPoint, Quaternion.Euler(0f,180f, 0f)) as GameObject;

		gameObject.transform.parent = noteDestination;
		gameObject.transform.localScale = noteScale * gameObject.transform.localScale;
		n.gameObject = gameObject;
		Transform noteBase = gameObject.transform;
		// Flipping mirrors both x and y; the accidental, dot, tie and tuplet pieces below reuse
		// this vector to stay consistent with the note.
		Vector3 flipTransform = new Vector3(flip?-1f:1f, flip?-1f:1f, 1f);
		if (!n.isRest()) {
			gameObject.transform.localScale = Vector3.Scale(gameObject.transform.localScale, flipTransform);
			GameObject accidentalGameObject = null;
			if (n.accidental == SongParser.Note.Accidental.FLAT) {
				accidentalGameObject = flatPrefab;
			} else if (n.accidental == SongParser.Note.Accidental.SHARP) {
				accidentalGameObject = sharpPrefab;
			}  else if (n.accidental == SongParser.Note.Accidental.EXPLICIT_NATURAL) {
				accidentalGameObject = naturalPrefab;
			}
			if (accidentalGameObject != null) {
				GameObject accidentalG = Instantiate(accidentalGameObject, startPoint + new Vector3(accidentalXOffset,accidentalYOffset, 0f), Quaternion.Euler(0f,180f, 0f)) as GameObject;
				// Parenting to the note makes every attachment move and be destroyed with it.
				accidentalG.transform.parent = noteBase;
				accidentalG.transform.localScale = flipTransform;
			}
			if (n.isDotted()) {
				GameObject dotG = Instantiate(dotPrefab, startPoint + new Vector3(noteDotXOffset, noteDotYOffset, 0f), Quaternion.Euler(0f,180f, 0f)) as GameObject;
				dotG.transform.localScale = flipTransform * dotScale;
				dotG.transform.parent = noteBase;
			}
			if (n.tiedNote != null) {
				// The tie spans the note's length: e.g. 2 ticks with xPerTick 1.5 and
				// tieMultiplier 1 gives duration 3, centred 1.5 scaled units right of the note.
				float duration = n.noteTicks.f * xPerTick * tieMultiplier;
				GameObject tieG = Instantiate(tiePrefab, Vector3.zero, Quaternion.Euler(0f,180f, 0f)) as GameObject;
				tieG.transform.parent = noteDestination;
				Vector3 tieScale = tieG.transform.localScale;
				tieG.transform.position = startPoint + new Vector3(flipTransform.y * tieOffset.x + tieScale.x * duration / 2f, flipTransform.y * tieOffset.y, 0f);
				// The tie's y scale is the opposite of the flip, so it curves on the side away
				// from the stem.
				tieG.transform.localScale = new Vector3(tieScale.x * duration, -flipTransform.y * tieScale.y, 1f);
				tieG.transform.parent = noteBase;
			}

			// Positions 0 to -8 are the five staff lines, so only even positions at -10 or below,
			// or above 0, get ledger lines.
			int firstLedgerBelow = -10;
			int topStaffLine = 0;
			// Runs only for notes at -10 or lower; e.g. position -13 draws ledgers at -12 and -10.
			for (int ledgerPosition = notePositionOnStaff; ledgerPosition <= firstLedgerBelow; ledgerPosition++) {
				if (ledgerPosition % 2 != 0) {
					continue;
				}
				float ledgerY = ledgerPosition * staffSpaceWidth / 2f + barYTop;
				GameObject ledgerG = Util.CreateLine(new Vector2(startPoint.x - ledgerLineLength / 2f, ledgerY), new Vector2(startPoint.x + ledgerLineLength / 2f, ledgerY), staffLineWidth, blackMat, "Ledger-" + ledgerPosition + "-" + n.ToString(), noteBase);
				Vector3 ledgerPos = ledgerG.transform.position;
				// Ledger lines are put at the note's depth so they layer with it.
				ledgerPos.z = startPoint.z;
				ledgerG.transform.position = ledgerPos;
			}
			// Runs only for notes above the top line; e.g. position 4 draws ledgers at 4 and 2.
			for (int ledgerPosition = notePositionOnStaff; ledgerPosition > topStaffLine; ledgerPosition--) {
				if (ledgerPosition % 2 != 0) {
					continue;
				}
				float ledgerY = ledgerPosition * staffSpaceWidth / 2f + barYTop;
				GameObject ledgerG = Util.CreateLine(new Vector2(startPoint.x - ledgerLineLength / 2f, ledgerY), new Vector2(startPoint.x + ledgerLineLength / 2f, ledgerY), staffLineWidth, blackMat, "Ledger-" + ledgerPosition + "-" + n.ToString(), noteBase);
				Vector3 ledgerPos = ledgerG.transform.position;
				ledgerPos.z = startPoint.z;
				ledgerG.transform.position = ledgerPos;
			}

			foreach (NotePlaced notifier in noteNotifiers) {
				notifier(startPoint.x, barYTop, n);
			}
		}
			
		// Only the first note of a tuplet draws the bracket, sized to cover all of the tuplet's
		// display ticks.
		if (n.isFirstNoteInTuplet) {
			// Double-width measure layouts also double the extra bracket width.
			float measureBarXModifier = ((SingletonPAGGameScript.parentInstance.currentSong.doubleMeasureBarWidth)?2f:1f);
			float duration = n.totalDisplayTicksInTuplet.f * xPerTick * tieMultiplier + extraTupletWidth*measureBarXModifier;
			float startOffset = tupletOffset.x;
			float flipOffsetY = -1f*flipTransform.y;
			float width = duration;
			GameObject barG = Instantiate(tupletBarPrefab, Vector3.zero, Quaternion.Euler(0f,180f, 0f)) as GameObject;
			barG.transform.parent = noteDestination;
			Vector3 barScale = barG.transform.localScale;
			barG.transform.position = startPoint + new Vector3(startOffset + barScale.x * width / 2f, flipOffsetY * tupletOffset.y, 0f);
			barG.transform.localScale = new Vector3(barScale.x * width, -flipOffsetY * barScale.y, 1f);
			barG.transform.parent = noteBase;
			
			GameObject numberG = Instantiate(tupletNumberPrefab, Vector3.zero, Quaternion.Euler(0f,180f, 0f)) as GameObject;
			numberG.transform.parent = noteDestination;
			// The number sits at the bracket's centre, shifted by tuplet3OffsetY on the same side
			// as the bracket.
			numberG.transform.position = startPoint + new Vector3(startOffset + barScale.x * width / 2f, flipOffsetY * tupletOffset.y + tuplet3OffsetY*flipOffsetY, 0f);
			numberG.transform.parent = noteBase;
		}
		
	}

	public GameObject InstantiateClef(float x, float y)
	{
		// Treble with its G4 offset is the default when the instrument's clef matches none of the
		// other three cases.
		Vector3 offset = trebleG4ClefOffset;
		GameObject clefPrefab = trebleClefPrefab;
		if (SingletonScript<BuildMode>.i.ClefForInstrument() == BuildMode.Clef.Treble8VAG4)
		{
			clefPrefab = treble8VAClefPrefab;
			offset = treble8VAG4ClefOffset;
		}
        else if(SingletonScript<BuildMode>.i.ClefForInstrument() == BuildMode.Clef.AltoC4)
        {
            offset = altoC4ClefOffset;
            clefPrefab = altoClefPrefab;
        }
        else if(SingletonScript<BuildMode>.i.ClefForInstrument() == BuildMode.Clef.BassF3)
        {
            offset = bassF3ClefOffset;
            clefPrefab = bassClefPrefab;
        }

        return Instantiate(clefPrefab, new Vector3(x, y, 0f) + offset, Quaternion.Euler(0f,180f, 0f)) as GameObject;
	}

	public int LayoutLine(SongParser.Song s, int i_note, int line)
	{
		// noteY is the top staff line of this line; barYBottom is four spaces lower, at the fifth
		// line.
		float noteY = staffCorner.position.y - GetLineSpacingForLine(line);
		float barYBottom = noteY - 4 * staffSpaceWidth;
		Rational ticksForLine = Rational.zero;
		int numnotes = s.notes.Count;
		// Adds up note ticks until the line's measure quota is reached (compared by integer part)
		// or the notes run out, giving the measure count that sets the staff length.
		for(int i_n = i_note; i_n < numnotes && ticksForLine.i < MEASURES_PER_LINE * s.ticksPerMeasure; i_n++)
		{
			SongParser.Note n = s.notes[i_n];
			ticksForLine += n.noteTicks;
		}
		int measuresForLine = ticksForLine.DivideWhole(s.ticksPerMeasure);
		float lineLength = GetLineLength (measuresForLine) + noteStartOffsetX;
		for (int i_staffLine = 0; i_staffLine < 5; i_staffLine++) {
			Vector2 start = staffCorner.position + Vector3.up * -i_staffLine * staffSpaceWidth - Vector3.up * GetLineSpacingForLine(line);
			Vector2 end = start + new Vector2(lineLength, 0);
			Util.CreateLine(start, end, staffLineWidth, blackMat, "StaffLine" + i_staffLine, noteDestination);
		}
		
		Util.CreateLine(new Vector2(staffCorner.position.x, noteY), new Vector2(staffCorner.position.x, barYBottom), staffLineWidth, blackMat, "MeasureBar0", noteDestination);
		Util.CreateLine(new Vector2(staffCorner.position.x + lineLength, noteY), new Vector2(staffCorner.position.x + lineLength, barYBottom), staffLineWidth, blackMat, "MeasureBarLast", noteDestination);

		GameObject clefG = InstantiateClef(staffCorner.position.x, noteY);
		clefG.transform.parent = noteDestination;
		
		Rational ticksSoFar = Rational.zero;
		int measureN = 0;
		for(; i_note < numnotes; i_note++)
		{
			SongParser.Note n = s.notes[i_note];
			float noteX = ticksSoFar.f * xPerTick;
			// A measure boundary is a whole tick count that is a positive multiple of
			// ticksPerMeasure; e.g. with 12 ticks per measure and 2 measures per line, a bar is
			// drawn at 12 and the line ends at 24.
			if (ticksSoFar.isWhole() && ticksSoFar.i % s.ticksPerMeasure == 0 && ticksSoFar.i > 0) {
				measureN++;
				if (measureN == MEASURES_PER_LINE) {
					// Returns the index of the first note that does not fit, which the next line
					// starts with.
					return i_note;
				}
				// The bar is drawn xMeasureBarSpacing to the left of the note that begins the
				// measure.
				float startPoint = noteStartingPoint.x + noteX - xMeasureBarSpacing;
				Util.CreateLine(new Vector2(startPoint, noteY), new Vector2(startPoint, barYBottom), staffLineWidth, blackMat, "MeasureBar" + (ticksSoFar.i/s.ticksPerMeasure), noteDestination);
			}

			int staffPosition = n.CurrentClefStaffPosition();
			DrawNote(n, noteX, staffPosition, FlippedYDir(n), noteY);
			ticksSoFar += n.noteTicks;
		}
		// Reaching the end of the notes returns the note count, which ends the loop in
		// LayoutNotes.
		return i_note;
	}

	public void LayoutNotes(SongParser.Song s)
	{
		ClearNotes();
		s.PostLoadTasks();
		// Double-width measures fit one per line; otherwise two per line.
		if (s.doubleMeasureBarWidth) {
			MEASURES_PER_LINE = 1;
		} else {
			MEASURES_PER_LINE = 2;
		}
		int i_note = 0;
		int line = 0;
		// Each LayoutLine call draws at least one note, because the boundary check needs
		// ticksSoFar > 0, so this loop always advances.
		while (i_note < s.notes.Count)
		{
			i_note = LayoutLine(s, i_note, line);
			line++;
		}
		
    }
	
	protected static NoteDrawer instance;
	/// <summary>
	/// Looks up the instance lazily and caches it; finding none or several returns null without
	/// caching, so the next access searches again.
	/// </summary>
	public static NoteDrawer i
	{
		get {
          if (instance != null) { return instance; } else {

			var objects = FindObjectsOfType<NoteDrawer>();
			if (objects.Length > 1) {
				Debug.LogError("More than one " + typeof(NoteDrawer) +" is in the scene!");
				return null;
			} else if (objects.Length == 0) {
				return null;
			}
			instance = objects[0];
              // Runs once for each newly cached instance.
              instance.SingletonCreated();
			return instance; }

		}
	}

	public virtual void SingletonCreated() { } // child classes can overwrite this
	
	public virtual void OnLevelWasLoaded()
	{
		// Clearing the cache after a level load makes the next access find the new scene's
		// instance.
		instance = null;	
	}
	
	//Need to call by hand
	public static void ForceReload()
	{
		// Same reset as after a level load, for callers that need a fresh lookup.
		instance = null;	
	}
}
