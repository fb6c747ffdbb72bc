/*
 * Fills the segment list for a lesson menu and reacts to taps on its entries. Start picks one
 * hard-coded list by build mode and, outside guitar builds, by the next lesson number. It sets the
 * title for the recorder lessons and only then runs the base start-up. ButtonPressed sends a
 * locked entry to the store scene and otherwise asks LoadingManager to find and run the entry's
 * scene. SegmentItem2 holds each entry's scene name, and the constructor used for an entry decides
 * whether it can ever be locked.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SegmentScroller2 : ListViewScroller2<SegmentItem2> 
{

    /// <summary>
    /// Icon for plain video and lesson segments; game and activity entries in the guitar list take
    /// theirs from extraIcons instead.
    /// </summary>
    public Texture2D defaultIcon;
    /// <summary>
    /// The guitar list reads indices 0 to 11, so it needs at least twelve textures or Start throws
    /// an IndexOutOfRangeException.
    /// </summary>
    public Texture2D[] extraIcons;

    /// <summary>
    /// Only the recorder lesson branches write to this text; the guitar list leaves it as set up in
    /// the scene.
    /// </summary>
    public Text title;

    /// <summary>
    /// The guitar build check comes first, so in that build the lesson number is never consulted.
    /// </summary>
    protected override void Start()
    {
		if(SingletonScript<BuildMode>.i.buildMode == BuildMode.BuildTypeMode.GuitarLesson)
		{
			// Every guitar entry uses the three-string constructor without the paid flag, so all
			// of them are enabled. The tuner entry's scene name is asked of BuildMode at this
			// moment rather than written out.
			dataItems = new List<SegmentItem2>() { 
				new SegmentItem2(defaultIcon, "EG_L01_001_005", "1) Introduction","Meet up with your instructor Mr. Noteworthy."),
				new SegmentItem2(defaultIcon, "EG_L01_006_AmpVideo", "2) Amp Intro","Learn the basic amp parts."),
				new SegmentItem2(defaultIcon, "EG_L01_010_GuitarVideo", "3) Electric Guitar Intro","Learn the parts of an Electric Guitar."),
				new SegmentItem2(extraIcons[0], "GuitarPuzzleGame", "4) Guitar Parts Game","Match the guitar parts with their names."),
				new SegmentItem2(extraIcons[1], "VUMeterGuitarGame", "5) Sound Check","A fun activity to MAKE SOME NOISE!!"),
				new SegmentItem2(defaultIcon, "EG_L01_013_015a", "6) Proper posture","How to hold your guitar."),
				new SegmentItem2(defaultIcon, "EG_L01_015b", "7) String Numbering","Learn the numbering of the strings and strum away."),
				new SegmentItem2(extraIcons[2], SingletonScript<BuildMode>.i.TuningGameScene(), "8) Guitar Tuner","Guitar sound a little off? Tune it up right here!"),
				new SegmentItem2(defaultIcon, "EG_L01_019d_021", "9) Open Strumming","Strum your guitar with all strings open."),
				new SegmentItem2(defaultIcon, "EG_L01_026a", "10) Fingering hand","Learn proper placement for your thumb."),
				new SegmentItem2(defaultIcon, "EG_L01_026c", "11) Note G","Learn the fingering for the note G."),
				new SegmentItem2(defaultIcon, "EG_L01_048a", "12) Chords Defined","Learn  what a chord is and how to read fingering charts."),
				new SegmentItem2(defaultIcon, "EG_L01_049_050a", "13) Intro G Chord","Learn the fingering for the G Chord."),
				new SegmentItem2(extraIcons[6], "TabGame-GTR_L01_041_Learn_G", "14) Play Along: G Chord"," A fun activity to learn the G Chord."),
				new SegmentItem2(defaultIcon, "EG_L01_060a", "15) Intro to C Chord","Learn the fingering for the C Chord."),
				new SegmentItem2(extraIcons[7], "TabGame-GTR_L01_064_Learn_C", "16) Play Along: C Chord"," A fun activity to learn the C Chord."),
				new SegmentItem2(extraIcons[8], "TabGame-GTR_L01_065b_Learn_CG", "17) Play Along: G and C Chords"," A fun activity to learn how to switch between two chords."),
				new SegmentItem2(defaultIcon, "EG_L01_066_067a", "18) Intro to D7 Chord","Learn the fingering for the D7 Chord."),
				new SegmentItem2(extraIcons[9], "TabGame-GTR_L01_076_Learn_D7", "19) Play Along: D7 Chord"," A fun activity to learn the D7 Chord."),
				new SegmentItem2(extraIcons[3], "ChordGame?0", "20) Chord Puzzle Game 01","Can you arrange these finger charts?"),
				new SegmentItem2(defaultIcon, "EG_L01_079_080", "21) C, G, D7 Chords Review"," A fun activity to learn the C G D7 Chords"),
				new SegmentItem2(extraIcons[10], "TabGame-GTR_L01_090b_Learn_Everything", "22) Play Along: C, G, and D7 Chord","Now put it all together in a fun Chord Progression."),
				new SegmentItem2(extraIcons[4], "ChordGame?1", "23) Chord Puzzle Game 02","Can you name these finger charts?"),
				new SegmentItem2(extraIcons[5], "ChordGame?2", "24) Chord Puzzle Game 03","Can you arrange a finger chart by just listening?"),
				new SegmentItem2(extraIcons[11], "TabGame-Riff_01", "25) Play Along: Riff 01"," A fun activity to learn strumming a rhythm and fingering. "),
				new SegmentItem2(defaultIcon, "EG_L01_099_100", "26) Recap Video","A review of this Electric Guitar Lesson."),
			};
		}
		else if(SingletonScript<LoadingManager>.i.nextLessonNumber == 0)
		{
			// Stored lesson numbers start at 0 here, so lesson 0 is shown as "Lesson 1".
			title.text = "Lesson " + (SingletonScript<LoadingManager>.i.nextLessonNumber+1);
			// Entries that pass two scene strings use the five-argument constructor, which is
			// always enabled and stores the first string as the scene to run. Entries L to S pass
			// true for the paid flag, so they stay locked until lesson content is purchased and
			// meanwhile show the store message instead of their description.
			dataItems = new List<SegmentItem2>() { 
				new SegmentItem2(defaultIcon, "LessonL00_IntroIntro_001", "A) Introduction", "Arrive for your first lesson and meet your instructor, Mr. Noteworthy."),
				new SegmentItem2(defaultIcon, "PinwheelGame","LessonL00_IntroRecorderFlythrough", "B) Pin Wheel Activity","Have fun making noise!!"),
				new SegmentItem2(defaultIcon, "LessonL00_IntroRecorderFlythrough", "C) Recorder Fly-Through", "Take a ride through your Recorder and learn the parts."),
				new SegmentItem2(defaultIcon, "PuzzleGame","LessonL00_A01", "D) Puzzle Game","Name the parts of your Recorder"),
				new SegmentItem2(defaultIcon, "LessonL00_A01", "E) Holding the Recorder", "Proper hand and finger placement. Don't forget, the thumb is a little different."),
				new SegmentItem2(defaultIcon, "LessonL00_Ba", "F) Proper Mouth Shape and Breath Control", "Learn the correct way to blow into your instrument."),
				new SegmentItem2(defaultIcon, "LessonL00_C01aa", "G) Correct Early Sounds", "Proper posture & mouthpiece placement. Intro to the note G."),
				new SegmentItem2(defaultIcon, "VUMeterRecorderGame","LessonL00_C02", "H) Meter Game","Hold a steady breath and score big points!"),
				new SegmentItem2(defaultIcon, "CupGame","LessonL00_Da", "I) Cup Game","Hold a note to fill the cups. Intro to whole, half, and quarter notes."),
				new SegmentItem2(defaultIcon, "LessonL00_Da", "J) Separate Notes", "Learn to use your tongue to separate notes."),
				new SegmentItem2(defaultIcon, "LessonL00_D02", "K) Intro G PlayAlong", "Using the note G, play whole, half and quarter notes."),
				new SegmentItem2(defaultIcon, "LessonL00_Ea", "L) Learn the Note A", "Proper finger placement with chart and practice with an echo.", true),
				new SegmentItem2(defaultIcon, "LessonL00_E02", "M) Play Along Game: Note A", "Using the note A.", true),
				new SegmentItem2(defaultIcon, "LessonL00_E03", "N) Play Along Game Notes G & A", "Using the notes G and A. Introduction to note and finger change.", true),
				new SegmentItem2(defaultIcon, "LessonL00_Fa", "O) Learn the Note B", "Proper finger placement with chart and practice with an echo.", true),
				new SegmentItem2(defaultIcon, "LessonL00_F02", "P) Play Along Game: Note B", "Using the note B.", true),
				new SegmentItem2(defaultIcon, "LessonL00_F03", "Q) Play Along Game: Notes G, A, & B", "Using the notes G, A, and B.", true),
				new SegmentItem2(defaultIcon, "LessonL00_F04", "R) Hot Cross Buns Song", "Play your first song using the 3 notes B, A, and G.", true),
				new SegmentItem2(defaultIcon, "LessonL00_REC01_Review", "S) Lesson Review", "Review of all the topics covered in this lesson.", true)
			};
		}
		else if(SingletonScript<LoadingManager>.i.nextLessonNumber == 2)
		{
			// Lesson number 2 shows as "Lesson 2", as the lesson list names it. Any other number in a
			// non-guitar build leaves dataItems and the title unchanged.
			title.text = "Lesson " + SingletonScript<LoadingManager>.i.nextLessonNumber;
			// None of these entries is marked paid, so every lesson 2 entry is enabled. Scene
			// strings, suffixes included, reach FindAndRunScene exactly as written.
			dataItems = new List<SegmentItem2>() { 
				new SegmentItem2(defaultIcon, "LessonL02_001", "A) Review Notes B A G",			"Review B, A, and G"),
				new SegmentItem2(defaultIcon, "EchoGame-REC_L02_02b_BAG?PlaySpecialClip", "B)  Play Along Game: Notes BAG",		"Review the notes B, A, and G"),
				new SegmentItem2(defaultIcon, "LessonL02_003A", "C) Learn the Note C "," Learn proper finger placement for the note C "),
				new SegmentItem2(defaultIcon, "EchoGame-REC_L02_04_C","D) Play Along Game: Note C "," Play the note C, play whole, half and quarter notes"),
				new SegmentItem2(defaultIcon, "LessonL02_005", "E) Play Along Game: Notes CBAG "," Play the note C along with B, A, and G."),
				new SegmentItem2(defaultIcon, "LessonL02_007A", "F) Learn the Note Low C "," Learn proper finger placement for the note Low C "),
				new SegmentItem2(defaultIcon, "EchoGame-REC_L02_08_C4","G) Play Along Game: Note Low C "," Play the note Low C, play whole, half and quarter notes"),
				new SegmentItem2(defaultIcon, "LessonL02_009A", "H) Play Along Game: Notes CBAGC "," Play the note C along with B, A, G and C."),
				new SegmentItem2(defaultIcon, "LessonL02_011A", "I) Learn the Note D "," Learn proper finger placement for the note D. "),
				new SegmentItem2(defaultIcon, "EchoGame-REC_L02_13_D","J) Play Along Game: Note D "," Play the note D, play whole, half and quarter notes"),
				new SegmentItem2(defaultIcon, "LessonL02_014", "K) Play Along Game: Notes CDGABC "," Play the note D along with Low C, G, A, B, and C."),
				new SegmentItem2(defaultIcon, "LessonL02_016", "L) Learn the Note E "," Learn proper finger placement for the note E"),
				new SegmentItem2(defaultIcon, "EchoGame-REC_L02_18_E","M) Play Along Game: Note E ","Play the note E, play whole, half and quarter notes"),
				new SegmentItem2(defaultIcon, "LessonL02_019", "N) Play Along Game: Notes CDEGABC "," Play the note E along with C, D, G, A, B, and C."),
				new SegmentItem2(defaultIcon, "LessonL02_021A", "O) Learn the Note F "," Learn proper finger placement for the note F"),
				new SegmentItem2(defaultIcon, "EchoGame-REC_L02_23_F","P) Play Along Game: Note F "," Play the note F, play whole, half and quarter notes"),
				new SegmentItem2(defaultIcon, "LessonL02_024", "Q) Play Along Game: Notes CDEFGABC "," Play the note F along with C, D, E, G, A, B, and C."),
				new SegmentItem2(defaultIcon, "LessonL02_026", "R) Learn what a scale is",string.Empty),
				new SegmentItem2(defaultIcon, "EchoGame-OdeToJoy", "S) Play Along Game: Ode to Joy "," Song Using The C major Scale ")
			};
		}
		
		// Runs after dataItems and title are set, so anything the base start-up reads from
		// dataItems is the list chosen above.
		base.Start();	
    }

    /// <summary>
    /// The cast assumes every item in this list is a SegmentItem2; any other ListScrollerData2
    /// would throw an InvalidCastException here.
    /// </summary>
    public override void ButtonPressed(ListScrollerData2 _item)
    {
        SegmentItem2 item = (SegmentItem2)_item;

        Debug.Log("List Item '" + item.name + "' clicked.");

        // A locked entry never runs its scene: it plays the deny sound when one is assigned, then
        // opens the store.
        if (!item.enabled)
        {
            if(SingletonScript<SoundEffectManager>.i.menuDeny != null)
                SingletonScript<SoundEffectManager>.i.menuDeny.PlayClip();
            
            SingletonScript<LoadingManager>.i.PushScene("StoreLessons");
            return;
        }

        // An unlocked entry hands its scene string to FindAndRunScene unchanged, with true as the
        // second argument.
        SingletonScript<SoundEffectManager>.i.PlayMenuTick();
        SingletonScript<LoadingManager>.i.FindAndRunScene(item.sceneName, true);


    }
}

/// <summary>
/// One list entry: the base display data plus the scene to run when the entry is tapped.
/// </summary>
public class SegmentItem2 : ListScrollerData2
{
    public string sceneName;
    public string sceneAppend;

	/// <summary>
	/// Enabled is true when the entry isn't paid or lesson content is purchased; the short-circuit
	/// means NativeCodeManager is only queried for paid entries. For example, requiresPaid true
	/// with no purchase gives enabled false, and the description becomes the store prompt.
	/// </summary>
	public SegmentItem2(Texture2D icon, string sceneName, string name, string description, bool requiresPaid = false)
        : base(!requiresPaid || SingletonScript<NativeCodeManager>.i.purchaseLessonContent, icon, name, description)
    {
        this.sceneName = sceneName;
        // Reads the enabled value set by the base constructor above.
        if (!enabled)
        {
            this.description = "Unlock this segment by buying lessons in the store!";
        }
    }

    /// <summary>
    /// Uses the scene name as both display name and description; always enabled.
    /// </summary>
    public SegmentItem2(Texture2D icon, string sceneName) : base(true, icon, sceneName, sceneName)
    {
        this.sceneName = sceneName;
    }

    /// <summary>
    /// Always enabled whatever the purchase state, and only gameSceneName becomes the scene that
    /// ButtonPressed runs.
    /// </summary>
    public SegmentItem2(Texture2D icon, string gameSceneName, string nextScene, string name, string description)
        : base(true, icon, name, description)
    {

        this.sceneName = gameSceneName;
    }
    
}
