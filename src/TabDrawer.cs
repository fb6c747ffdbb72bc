/*
 * Draws guitar tablature on a six-line staff and tracks which tab the gold bar is over.
 * LayoutNotes clears earlier notes and lays the song out line by line. Each LayoutLine call sizes
 * the line from tab lengths and draws strings, labels and measure bars. It then calls DrawTab for
 * each tab until MEASURES_PER_LINE measures are filled, and returns the index to resume from.
 * DrawTab places one fret number per played string and tells every tabNotifiers delegate where the
 * tab went, while UpdateStaffPosition moves the gold bar and switches the highlighted name box.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class TabDrawer : MusicDrawerSingleton {

	protected static TabDrawer instance;

	public float lineGrowthRate = 1.3f;
	public float tabDrawingOffsetX = 4;
	public float stringTextOffsetX = 3;
	public GameObject tabFingeringTextPrefab;
	public GameObject[] chordChartPrefabs;
	public GameObject generic3DTextPrefab;

	public delegate void TabPlaced(float x, float y, SongParser.Tab tab);

	/// <summary>
	/// Each delegate gets the tab's world x (noteStartingPoint.x plus its offset) and the top of
	/// its staff, after the fret numbers are created.
	/// </summary>
	public List<TabPlaced> tabNotifiers = new List<TabPlaced>();

	/// <summary>
	/// Name box the gold bar is over; compared by reference so leave and enter calls fire only when
	/// the box changes.
	/// </summary>
	GuitarTabNameBox currentGuitarTabBox;

	public void UpdateStaffPosition(float distance)
	{
		UpdateGoldBarPosition(distance);
		SongParser.Tab tab = null;
		// While playing, the current tab comes from the index on the song's first track; otherwise
		// it comes from pitch detection.
		if (NotePlayer.i.isPlaying())
		{
			if (SingletonPAGGameScript.parentInstance == null)
				Debug.LogWarning("Missing instance!");
			if (SingletonPAGGameScript.parentInstance.currentSong == null)
				Debug.LogWarning("Missing current song!");

			var song = SingletonPAGGameScript.parentInstance.currentSong;
			int currentNoteIndexOrTabindex = song.tracks[0].GetCurrentNoteOrTabIndex();
			// -1 before the first tab has started, e.g. right after a rewind while playing.
			tab = currentNoteIndexOrTabindex < 0 ? null : song.tabs[currentNoteIndexOrTabindex];
		}
		else
		{
			tab = PitchDetectionManager.i.GetCurrentTab();
		}
		if (tab == null)
		{
			return;
		}
		// Leaves the old box before entering the new one; a null on either side just skips that
		// call, and a null tab returns early without touching the current box.
		if (currentGuitarTabBox != tab.guitarTabNameBox)
		{
			if (currentGuitarTabBox != null)
			{
				currentGuitarTabBox.GoldBarLeavesBox();
			}
			currentGuitarTabBox = tab.guitarTabNameBox;
			
			if (currentGuitarTabBox != null)
			{
				currentGuitarTabBox.GoldBarOverBox();
			}
		}
	}


	public void DrawTab(SongParser.Tab tab, float x, float barYTop)
	{
		int staffPosition = 0;
		// staffPosition is always 0, so the fingering column starts at barYTop.
		float lineStartingPoint = staffPosition * staffSpaceWidth / 2 + barYTop;
		Vector3 pos = new Vector3(noteStartingPoint.x + x, lineStartingPoint, noteStartingPoint.z - 0.1f); //0.1f means notes will be above the tab

		// Rests draw nothing and do not notify tabNotifiers.
		if (tab.isRest()) {
			return;
		}
		var textPrefab = tabFingeringTextPrefab;
		int stringIndex=0;
		var tabFingerings=new GameObject(tab.chordName);
		tabFingerings.transform.position=pos;
		tabFingerings.transform.parent = noteDestination;
		tab.gameObject = tabFingerings;
		
		foreach ( ChordList.GuitarFingering fingering in tab.chord.AllFingeringsHighToLow())
		{
			// Muted strings still advance stringIndex so each fret number stays on its own
			// string's row.
			if (fingering.finger == "X")
			{
				stringIndex++;
				continue;
			}

			// Row n sits n staff spaces below the top line; with staffSpaceWidth 1 the third entry
			// lands 2 units down.
			Vector3 position = pos-Vector3.up*(staffSpaceWidth * stringIndex);
			var gObj=Instantiate(textPrefab, position, Quaternion.Euler(0,0,0)) as GameObject;
			gObj.transform.parent = tabFingerings.transform;
			gObj.name=tab.chordName + " position " + fingering.position + " on string: " + stringIndex;
			gObj.GetComponent<TextMesh>().text=""+fingering.position;
			gObj.transform.position = position;
			stringIndex++;
		}

		foreach(var responder in tabNotifiers){
			responder(pos.x, barYTop, tab);
		}
	}

	//returns the index of the first tab that was not drawn on this line
	public int LayoutLine(SongParser.Song s, int i_tab, int line)
	{
		int numLines = 6;
		float lineCurrentBottom = staffCorner.position.y - GetLineSpacingForLine(line);
		float barBottom = lineCurrentBottom - (numLines - 1) * staffSpaceWidth;

		Rational currentTicks = Rational.zero;
		int max = s.tabs.Count;
		// Sums tab lengths from i_tab until the total stops being whole or its i reaches
		// MEASURES_PER_LINE * ticksPerMeasure, to size the line before anything is drawn.
		for (int j = i_tab; j < max && currentTicks.isWhole() && currentTicks.i < MEASURES_PER_LINE * s.ticksPerMeasure; j++)
		{
			var tab = s.tabs[j];
			currentTicks += tab.noteTicks;
		}
		// Integer division drops a partial measure from the staff length.
		int numMeasures = currentTicks.i / s.ticksPerMeasure;
		float lineLength = GetLineLength(numMeasures) + noteStartOffsetX;

		// Top to bottom, high string to low, as the frets are placed.
		string[] lineNames = new string[]{"E", "B", "G", "D", "A", "E"};

		float lineWidth = staffLineWidth;
		for (int i = 0; i < numLines; i++)
		{
			Vector2 startPoint,endPoint;
			startPoint = staffCorner.position + Vector3.up * staffSpaceWidth * (-i) - Vector3.up * GetLineSpacingForLine(line);
			endPoint = startPoint + new Vector2(lineLength, 0);
			Util.CreateLine(startPoint, endPoint, lineWidth, blackMat, "StaffLine" + i, noteDestination);
			// Each lower line is lineGrowthRate times thicker; at 1.3 the sixth line is about 3.71
			// times staffLineWidth.
			lineWidth *= lineGrowthRate;

			//add text
			GameObject go = GameObject.Instantiate(generic3DTextPrefab, startPoint - Vector2.right*stringTextOffsetX, Quaternion.identity) as GameObject;
			go.GetComponent<TextMesh>().text = lineNames[i];
			go.transform.parent = noteDestination;

			go = GameObject.Instantiate(generic3DTextPrefab, endPoint + Vector2.right*stringTextOffsetX, Quaternion.identity) as GameObject;
			go.GetComponent<TextMesh>().text = "" + (1+i);
			go.transform.parent = noteDestination;
		}

		// After the loop lineWidth is about 4.83 times staffLineWidth at 1.3, so the measure bars
		// extend past the thickest line.
		barBottom -= lineWidth;
		Util.CreateLine(new Vector2(staffCorner.position.x, lineCurrentBottom), 
		                new Vector2(staffCorner.position.x, barBottom), 
		                staffLineWidth, blackMat, "MeasureBar0", noteDestination);
		Util.CreateLine(new Vector2(staffCorner.position.x + lineLength, lineCurrentBottom), 
		                new Vector2(staffCorner.position.x + lineLength, barBottom), 
		                staffLineWidth, blackMat, "MeasureBarLast", noteDestination);

		Rational currentTickPlace = Rational.zero;
		int measuresSoFar = 0;

		for (; i_tab < max; i_tab++)
		{
			var tab = s.tabs[i_tab];

			//stuff to help draw the notes
			float x = currentTickPlace.f * xPerTick;

			// At a measure boundary other than the start, count the measure and draw its bar
			// xMeasureBarSpacing left of this tab.
			if (currentTickPlace.isWhole() && (currentTickPlace.i % s.ticksPerMeasure) == 0 
				&& currentTickPlace.i > 0)
			{
				//modify the barDrawpoint
				measuresSoFar++;
				if (measuresSoFar == MEASURES_PER_LINE)
				{
					return i_tab;//NOTE: early exit, returns where we left off and doesn't draw this tab
				}
				float measureBarXPos = noteStartingPoint.x + x - xMeasureBarSpacing;
				Util.CreateLine(new Vector2(measureBarXPos, lineCurrentBottom), 
				                new Vector2(measureBarXPos, barBottom), 
				                staffLineWidth, blackMat, "MeasureBar" + (currentTickPlace.i / s.ticksPerMeasure), noteDestination);
			}

			DrawTab(tab, x, lineCurrentBottom);
			currentTickPlace+=tab.noteTicks;

		}//note loop
		return i_tab;

	}


	/// <summary>
	/// PostLoadTasks runs before any layout, and line grows by one per call so each LayoutLine gets
	/// its own GetLineSpacingForLine offset.
	/// </summary>
	public void LayoutNotes(SongParser.Song s)
	{
		ClearNotes();
		s.PostLoadTasks();
		
		int i_tab = 0, line = 0;
		while (i_tab < s.tabs.Count)
		{
			i_tab = LayoutLine(s, i_tab, line);
			line++;
		}
	}

	#region  implemented abstract members of SingletonScript

	public virtual void SingletonCreated ()
	{

	}

	//every time a new scene is loaded, clear out the singleton...
	public virtual void OnLevelWasLoaded () {
		instance = null;
	}

	/// <summary>
	/// Clears the cache so the next access to i searches the scene again.
	/// </summary>
	public static void ForceReload() {
		instance = null;
	}

	/// <summary>
	/// Returns the cached instance, or searches the scene: none gives null, more than one logs an
	/// error and gives null, and exactly one is cached and gets SingletonCreated.
	/// </summary>
	public static TabDrawer i
	{
		get
		{
			if (instance != null)
				return instance;
			TabDrawer[] gs = FindObjectsOfType<TabDrawer>();
			if (gs.Length > 1)
			{
				Debug.LogError("More than one "+ typeof(TabDrawer) +" is in the scene!");
				return null;
			} else if(gs.Length == 0) 
			{
				return null;
			} else {
				instance = gs[0];
				instance.SingletonCreated();
				return instance;	
				
			}
		}
	}
	#endregion
}
