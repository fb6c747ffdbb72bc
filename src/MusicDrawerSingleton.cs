/*
 * Abstract base for drawers that lay notes out on staff lines, two measures per line, grouped into
 * pages. It turns a distance along the song into a gold bar position: the line within the page,
 * plus x within that line. When the page changes, it records the old and new page offsets and the
 * time. Update then eases the drawer's vertical position between them over 0.2 seconds, or jumps
 * at once for guitar chart or keyboard instruments. Layout values come from the current song of
 * SingletonPAGGameScript.parentInstance.
 */
using UnityEngine;


public abstract class MusicDrawerSingleton : Script {

	public Transform noteDestination;

	public float noteStartOffsetX;
	
	public float _xPerTick;
	
	public Vector3 noteStartingPoint { 
		get {
			return staffCorner.position + new Vector3(noteStartOffsetX, 0, -1);
		}
	}

	public Transform staffCorner;

	public Material blackMat;
	public Material whiteMaterial;

	protected Vector3 staffStartPosition;
	

	public float noteScale = 1;

	public float lineSpacingEasy;
	public float lineSpacingMed;
	public float lineSpacingHard;

	public float xMeasureBarSpacing = 3;

	public Transform goldBar;

	public float staffLineWidth = 1;
	public float staffSpaceWidth = 2;

	public float currentScrollPageOffset;
	public float currentScrollPageLastUpdateTime;
	public float currentScrollPageOffsetPrevious;

	public static int MEASURES_PER_LINE = 2;

	public float xPerTick { 
		get {

			if(SingletonPAGGameScript.parentInstance.currentSong == null) {

				Debug.Log("OMG OMG OMG");
				Debug.Break();
			}
		float stickX =  _xPerTick;
		if(SingletonPAGGameScript.parentInstance.currentSong.beatUnit == 4 && SingletonPAGGameScript.parentInstance.currentSong.ticksPerMeasure == 10) {
			// Songs with beat unit 4 and 10 ticks per measure use four fifths of the base spacing,
			// so their measure is as wide as an 8 tick one (10 × 0.8 = 8).
			stickX = _xPerTick / 5 * 4;
		}

			return (SingletonPAGGameScript.parentInstance.currentSong.doubleMeasureBarWidth) ? stickX * 2 : stickX;
		}
	}


	public float extraPageAdvance = 1.5f;

	public float pageSpacing = 100;


	public void ClearNotes() {
		// Destroy takes effect after the current frame, so destroying children while enumerating
		// them skips none.
		foreach(Transform t in noteDestination) {
			Destroy(t.gameObject);
		}
	}



	public float GetLineSpacing() {
		int displayMode = SingletonPAGGameScript.parentInstance.displayMode;
		// The chart modes use easy spacing and note names medium; every other mode uses hard.
		if(displayMode == SingletonPAGGameScript.DISPLAY_MODE_ALWAYS_CHART || displayMode == SingletonPAGGameScript.DISPLAY_MODE_SMART_FINGERINGS) {
			return lineSpacingEasy;
		} else if(displayMode == SingletonPAGGameScript.DISPLAY_MODE_NOTE_NAMES) {
			return lineSpacingMed;
		} else {
			return lineSpacingHard;
		}
	}

	static int GetLinesPerPage() {

		return SingletonPAGGameScript.parentInstance.GetLinesPerPage();

	}

	public float GetLineSpacingForLine(int line) {

		int linesPerPage = GetLinesPerPage();
		int currentLine = Mathf.FloorToInt(line);

		float fullPagesCount = currentLine / linesPerPage * pageSpacing;

		float baseOnPage = ((currentLine % linesPerPage) * GetLineSpacing());

		return baseOnPage + fullPagesCount;
	}

	public float GetLineLength(int measureCount) {
		return measureCount * SingletonPAGGameScript.parentInstance.currentSong.ticksPerMeasure * xPerTick;

	}

	public void UpdateGoldBarPosition(float distance) {

		if (SingletonPAGGameScript.parentInstance == null) {

			Debug.LogWarning("Parent instance null");
		}
		
		distance += 0.01f;

		float lastTick = SingletonPAGGameScript.parentInstance.currentSong.totalTicks.f;

		// Stopping just short of the song's end keeps the modulo below from wrapping onto an extra
		// line when the song ends exactly at a line end.
		float maximumDistance = lastTick * xPerTick - 0.01f;

		
		distance = Mathf.Clamp(distance, 0, maximumDistance);

		
		// The page is chosen extraPageAdvance ahead of the bar, so scrolling moves to the next
		// page slightly before the bar gets there.
		float clampedDistance = Mathf.Clamp(distance + extraPageAdvance, 0, maximumDistance);

		float lineLength = GetLineLength(MEASURES_PER_LINE);

		int currentScrollPage = Mathf.FloorToInt(clampedDistance / lineLength);

		int currentLine = Mathf.FloorToInt(distance / lineLength);

		int linesPerPage = GetLinesPerPage();

		float newScrollOffset = currentScrollPage / linesPerPage * pageSpacing;



		float scrollExtraOffset = GetLineSpacingForLine(currentLine) ;

		// x is the distance within the current line, and y moves down by that line's offset.
		goldBar.position = noteStartingPoint + new Vector3( distance % lineLength, -scrollExtraOffset);

		// Updating only on change means the easing in Update restarts only when the page changes.
		if(this.currentScrollPageOffset != newScrollOffset ) {

			this.currentScrollPageOffsetPrevious = currentScrollPageOffset;

			this.currentScrollPageOffset = newScrollOffset;			
			this.currentScrollPageLastUpdateTime = Time.time;

		}
	}

	public float staffRightOffset() {
		int ticksPerMeasure = SingletonPAGGameScript.parentInstance.currentSong.ticksPerMeasure;
		if(ticksPerMeasure == 10 && SingletonPAGGameScript.parentInstance.currentSong.beatUnit == 4) {
			// This matches the four fifths spacing in xPerTick for these songs.
			ticksPerMeasure = 8;
		}

		// Shorter measures shift the staff right by the missing width. Six ticks at an xPerTick of
		// 2 give (8 - 6) × 2 = 4. With doubleMeasureBarWidth, xPerTick has already doubled this to
		// 8, and halving brings it back to 4.
		float staffOffset = (8 - ticksPerMeasure) * xPerTick;
		if(SingletonPAGGameScript.parentInstance.currentSong.doubleMeasureBarWidth) {
			staffOffset /= 2;
		}
		return staffOffset;
	}

		public void Start () {
		this.staffStartPosition = transform.position;	
	}
	
	public void Update () {

		if(SingletonScript<BuildMode>.i.CurrentInstrumentGuitarChart()|| SingletonScript<BuildMode>.i.UsesKeyboard()) {
			// Making the previous offset equal the current one makes the Hermite blend return the
			// current offset at once.
			UpdatePositionInstantly();
		}

		// delta rises from 0 to 1 over the 0.2 seconds after the last page change.
		float delta = (Time.time - currentScrollPageLastUpdateTime) / 0.2f;

		delta = Mathf.Clamp01(delta);


		float parameter = Mathfx.Hermite(currentScrollPageOffsetPrevious, currentScrollPageOffset, delta);

		// Positions are relative to the start position captured in Start.
		this.transform.position = staffStartPosition + Vector3.up * parameter + Vector3.right * staffRightOffset();
		
	}

	public void UpdatePositionInstantly() {

		currentScrollPageOffsetPrevious = currentScrollPageOffset;
	}
}
