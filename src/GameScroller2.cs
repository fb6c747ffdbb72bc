/*
 * Fills a list scroller with mini-game entries and opens the chosen game's scene when its button
 * is pressed. Start first ends lesson mode, then picks one of two fixed lists by build mode. The
 * GuitarLesson mode gets guitar games, including three ChordGame entries that share one scene and
 * differ only in the context dictionary they carry. Any other mode gets the recorder games, plus a
 * tuner when the build allows it. Assigning dataItems builds the rows, and base.Start then applies
 * the shared scroller setup. A press pushes the item's scene with its context through
 * LoadingManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameScroller2 : ListViewScroller2<GameItem2> {
	/// <summary>
	/// Inspector-assigned icons; a null one gives a row with no icon sprite, because the row
	/// controller's Setup creates a sprite only for a non-null texture.
	/// </summary>
	public Texture2D iconPuzzle;
	public Texture2D iconVU;
	public Texture2D iconPinwheel;
	public Texture2D iconCupGame;
	public Texture2D iconChord1;
	public Texture2D iconChord2;
	public Texture2D iconChord3;
	public Texture2D iconTuning;
    public Texture2D iconSoundCheck;
	
	protected override void Start () {
        // Let's not remain in lesson mode, OK?
        LessonManager.EndLessonMode();
	
        // Guitar lesson builds get their own list; the tuner's scene name comes from
        // BuildMode.TuningGameScene rather than a fixed string.
        if (SingletonScript<BuildMode>.i.buildMode == BuildMode.BuildTypeMode.GuitarLesson) {
            dataItems = new List<GameItem2> {
			    new GameItem2 ("Puzzle Game", "Learn the parts of the guitar!", "GuitarPuzzleGame", iconPuzzle),
			    new GameItem2( "Guitar Tuner", "Tune your guitar!", SingletonScript<BuildMode> .i.TuningGameScene(), iconTuning){},
			    new GameItem2( "Chord Game - Build a Chord", "Construct the finger chart for the chord displayed. Strum the strings to check your chord!", "ChordGame", iconChord1, SingletonScript<LoadingManager> .i.CreateContext("Mode", ChordGameManager.ChordGameMode.PlaceFingerings)){},
			    new GameItem2( "Chord Game - Identify a Chord", "Select the name of the chord shown on the finger board.", "ChordGame", iconChord2, SingletonScript<LoadingManager>.i.CreateContext("Mode", ChordGameManager.ChordGameMode.PickChord)){},
			    new GameItem2( "Chord Game - Hearing Chords", "Construct the finger chart for the chord heard while pushing the blue button.", "ChordGame", iconChord3, SingletonScript<LoadingManager>.i.CreateContext("Mode", ChordGameManager.ChordGameMode.HearChordPlaceFingers)),
                new GameItem2 ("Sound Check", "Make some noise!", "VUMeterGuitarGame", iconSoundCheck){},
            };
		}
		else {
            List<GameItem2> items = new List<GameItem2> {
			    new GameItem2 ("Puzzle Game", "Put your recorder together!", "PuzzleGame", iconPuzzle){},
			    new GameItem2( "Pinwheel Game", "Play your recorder to spin a pinwheel!", "PinwheelGame", iconPinwheel),
			    new GameItem2( "Meter Game", "Can you control your volume?", "VUMeterRecorderGame", iconVU),
			    new GameItem2( "Cup Game", "Hold a note to fill a cup!", "CupGame", iconCupGame),
			};

            // The tuner row is added only when ShowTuner is set, so the recorder list has either
            // four or five entries.
            if (SingletonScript<BuildMode>.i.ShowTuner) {
                items.Add(new GameItem2("Tuner", "Tune your instrument!", SingletonScript<BuildMode>.i.TuningGameScene(), iconTuning));
            }            
            // The rows are built when dataItems is assigned, so the list is complete first.
            dataItems = items;
        }   
		
		// dataItems is assigned before this call so the deferred reselection that base Start
		// schedules from a saved selectedIndex finds rows to index.
		base.Start ();
	}
	
	/// <summary>
	/// The data arrives typed as the base class from the row controller; every row here is built
	/// from a GameItem2, so the cast yields the scene and context.
	/// </summary>
	public override void ButtonPressed(ListScrollerData2 _item) {
		GameItem2 item = _item as GameItem2;
		Debug.Log ("List Item '"+item.name+"' clicked.");
		
		// The context is null for entries built without one, such as the puzzle game, and is
		// passed on unchanged.
		SingletonScript<LoadingManager>.i.PushScene(item.scene, item.context);
	}
}


/// <summary>
/// Row data for one game: the base fields drive the row's look, while scene and the optional
/// context tell LoadingManager what to open. Every game item is built enabled.
/// </summary>
public class GameItem2 : ListScrollerData2 {
	public string scene;
	public Dictionary<string, object> context;
	public GameItem2 (string name, string description, string scene, Texture2D icon, Dictionary<string, object> context = null) : base (true, icon, name, description) {
		this.scene = scene;
		this.context = context;
	}
}
