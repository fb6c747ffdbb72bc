using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class BuildMode : SingletonScript<BuildMode> {
    /// <summary>
    /// Unity serializes enum fields by their integer value. Inserting or reordering members changes
    /// which instrument every saved scene and prefab refers to, and that includes Invalid.
    /// </summary>
    public enum Instrument {
        //Don't change these unless you want to change every instance in all the scenes (or wait until that goes private.)
        Recorder,
        Flute,
        Violin,
        Trumpet,
        Cello,
        Viola,
        Clarinet,
        Trombone,
        Frenchhorn,
        TenorSax,
        AltoSax,
        Baritone,
        Tuba,
        GuitarClassical,
        GuitarAcoustic,
        GuitarElectric,
        GuitarBass,
        BaritoneSax,
        Piccolo,
        StringBass,
        BassClarinet,
        Oboe,
        Bassoon,
        Piano,
        Invalid
    }

    public Instrument currentInstrument;

    public string sampleNameOverride;

    //to game: PAG or HME
    public string urlForCrossPromotingPAGandNR;

    public bool _hideSocialMediaButtons;
    public bool _useSubduedColors;

    public bool showOnlyPublicDomainSongs = false;
    public bool allPublicDomainSongsAreUnlocked = true;

    public bool disableSongStore;

    public bool suffixForALZ;

    public bool hideMySongsCategory;

    public bool dordaTroResearchReports;
    public bool dordaTroOpening;

    public bool limitToOneChordAtATime;

    public bool HideSingleNoteSongs; //Is it a note racer song? If so, we should usually hide this when displaying the songs (all type.)

    public bool HideSongPacks; //Should we hide the song packs

    public bool showRiffSongs; //Should we show only songs that we tagged as riffrock

    public bool useElectricGuitarNeuralNetwork = true; //Reduced processing to speep up electric guitar, side effect is that it no longer recognizes overtones, because this processing was moved to the CNN

    public string displayName;

    public bool ShowTuner;

    public Texture2D guitarBackgroundAsset;
    public Texture2D extraSplashAsset;

    public Texture2D instrumentSelectionIcon;
    public Sprite instrumentSelectionSprite;

    public Sprite NoteRacerSpriteForPAGCrossPromotion;

    [Tooltip("This prefab shall be used to instantiate the main menu- the one that appears on the right side of the screen. Probably should only appear in the lesson build modes.")]
    public GameObject mainMenuPrefab;

    public string UnityAdID = "YOUR_UNITY_AD_ID";
    public string UnityAdIDAndroid = string.Empty;

    public BuildTypeMode buildMode;

    [Tooltip("Due to poor low frequency microphone response, we often have difficulties with low notes. Check this box to improve that. This feature\nadds zero amplitude peaks at for the current correct note, so we can sum overtones into that false peak. Used for when we can hear overtones of a note, but the fundamental\nis too low for the microphone to pick up.")]
    public bool addFalsePeaksForVeryLowInstruments = false;


	public float chordVolumeOverride = 0.75f;

	public float tabWrongEndTime = 0.02f;

	public int _InstrumentMinFrequency = 220;


	public int _InstrumentSoundsVsWrittenTranspose = 0;

	[HideInInspector]
	public int UserSettingsTransposeOnParse = 0;

	[Tooltip("Immediately upon reading a song, transpose it by this number of semitones. Used for instruments that don't play in C.\nAlso occasionally used to push instruments into the proper range for our music.")]
	[SerializeField]
	private int _InstrumentTransposeOnParse = 0; //Always write to this using the helper methods


    [Tooltip("Notes above this number (not including this number) will be transposed down one octave. This transposition is applied last. \nThis was designed only to apply to notes without a fingering chart matrix. It applies to instruments like violin, guitar, and piano.\nIf set to zero, it will never transpose for this reason. If an instrument has a fingering chart matrix, this value is ignored, and notes \noutside the finger chart will be transposed.")]
	public int transposeNotesAboveNN = 0;

	[Tooltip("Notes below this number (not including this number) will be transposed up one octave. This transposition is applied last. \nThis was designed only to apply to notes without a fingering chart matrix. It applies to instruments like violin, guitar, and piano.\nIf set to zero, it will never transpose for this reason. If an instrument has a fingering chart matrix, this value is ignored, and notes \noutside the finger chart will be transposed.")]
	public int transposeNotesBelowNN = 0;

    public int startingNoteForNoteRacer = 0;

    public int firstNoteExercise = 0;

    [Tooltip("Used for string and guitar instrument fingering charts and for listening note indicators on bottom of screen.\nFor the listening indicator dots, the InstrumentSoundsVsWrittenTranspose is applied to it.\nFor guitars, it is used to determine the placement of fingers on the big horizontal guitar neck.\nFor non-guitar string instruments, it used to generate the entire finger chart. It should be set to the number associated with the lowest open string on the instrument.\nThis should be the same as the midi note.")]
	public int _CurrentInstrumentFirstNN = 80; //The lowest note that we use on that instrument

	public GameObject fingeringChartPrefab;

    public GameObject fingeringChartScorePagePrefab;

	public string _FlurryAnalyticsKeyForInstrument;

	public string _FlurryKeyAmplify;

	public Clef _ClefForInstrument;

	[Tooltip("Does this instrument use the orchestral fingering charts? Violin, viola, etc. Guitars have strings, but should not have this box checked.")]
	public bool _CurrentInstrumentIsStringed;

	public bool _UseGuitarFingeringChart;

	public bool maxListenTime;

	public float maxListenTimeDuration = 0.75f;

	public bool sustainedNotesAdvanceThroughRests = false;

	public bool automaticallyAdvanceIfDurationIsMetWhenRepeatedNotes = false;

	public bool automaticallyAdvanceIfDurationIsMetAlways = false;

    public string reviewURL;

    [HideInInspector]
    public bool NNDisplayMode; //Are we showing note names or note numbers? This is runtime state.

    /// <summary>
    /// This enum is serialized by value like Instrument, so only append new modes at the end.
    /// </summary>
    public enum BuildTypeMode {
        RecorderLesson,
        GuitarTuner,
        StandaloneEcho, //Just plays back what it hears, can switch instruments
        GuitarLesson,
        JumpDuck,
        NoteRacer
    }

    /// <summary>
    /// This enum is serialized by value too. StaffPositionForTopLineOfCurrentStaff throws for any
    /// clef it does not list.
    /// </summary>
    public enum Clef {
        BassF3,
        AltoC4,
        TrebleG4,
        Treble8VAG4
    }

	[HideInInspector]
	public bool userMuteMainTrack;
	[HideInInspector]
	public bool userMuteAccompaniment;

	//Only used in prestissimo- it's a grace period before regaining control of the chart
	[HideInInspector]
	public bool UseGracePeriod = true; //Added 8/7/2016 for special cased mercy rule in C Elly Asks

    //This is how far into the track a note must be played before we recognize it as a failure
    //This variable is different for each instrument because factors such as bad range and bad microphone placement make a big difference
    public float tabCorrectProportion = 0.95f;

	public float listeningThreshold = 0.5f;
	//Below from TabController.cs used when we don't know how loud the note will be to determine listening threshold
	public float listeningMinFactorThreshold = 0.05f; //How much difference between second highest peak and highest peak

	public float androidDeviceListeningThreshold = 0.76f; //Determines whether we should accept the note for checking against the fingering chart
	public float androidDeviceLlisteningMinFactorThreshold = 0.18f; //How much difference between second highest peak and highest peak
	public int androidDeviceShiftSizeExponent = 11; //This was 12, though audio response works pretty well at 13.
	public float androidDeviceMaxDeltaTime = 0.5f;

    public static void OverrideInstance(BuildMode bm) {
        // This replaces the singleton instance directly. SetBuildMode does the same.
        instance = bm;
    }

	public string GetSampleName() {
		// A null or empty override falls back to the enum name, for example "GuitarBass".
		return string.IsNullOrEmpty(sampleNameOverride) ? currentInstrument.ToString() : sampleNameOverride;
	}

	public bool hideSocialMediaButtons {
		get {
			// On Android social media buttons are always hidden, whatever the inspector flag says.
			return _hideSocialMediaButtons || PersistManager.i.scholasticMode || Application.platform == RuntimePlatform.Android;
		}
	}

	public bool useSubduedColors {
		get {
			return _useSubduedColors || PersistManager.i.scholasticMode;
		}
	}

	public bool StoreDisabled() {
		return disableSongStore || PersistManager.i.scholasticMode;
	}

	/// <summary>
	/// This uses the same condition as StoreDisabled, so a disabled store always means every song
	/// is free.
	/// </summary>
	public bool AllSongsFree() {
		return disableSongStore || PersistManager.i.scholasticMode; 
	}

	public int InstrumentMinFrequency() {
		return _InstrumentMinFrequency;
	}

	public int InstrumentSoundsVsWrittenTranspose() {
		return _InstrumentSoundsVsWrittenTranspose;
	}

	/// <summary>
	/// The effective transpose is the serialized instrument value plus the user's slider. The
	/// setter subtracts the slider so the getter returns exactly what was set. For example, with
	/// the slider at 2, setting 5 stores 3 and reading gives 5.
	/// </summary>
	public int InstrumentTransposeOnParse {
		get {
			return _InstrumentTransposeOnParse + UserSettingsTransposeOnParse;
		}
		set {
			_InstrumentTransposeOnParse = value - UserSettingsTransposeOnParse;
		}
	}

	public int InstrumentTransposeOnParseWithoutSlider {
		get {
			return _InstrumentTransposeOnParse;
		}
	}

	public int CurrentInstrumentFirstNN() {
		return _CurrentInstrumentFirstNN;
	}

	public bool IsGuitar() {
		return currentInstrument == Instrument.GuitarAcoustic ||
			currentInstrument == Instrument.GuitarElectric ||
			currentInstrument == Instrument.GuitarClassical ||
			currentInstrument == Instrument.GuitarBass;
	}

	public int NumberOfStrings() {//For fingering chart creation
		if (currentInstrument == Instrument.Violin)
			return 4;
		if (currentInstrument == Instrument.Cello)
			return 4;
		if (currentInstrument == Instrument.Viola)
			return 4;
		if (currentInstrument == Instrument.GuitarAcoustic)
			return 6;
		if (currentInstrument == Instrument.GuitarElectric)
			return 6;
		if (currentInstrument == Instrument.GuitarClassical)
			return 6;
		if (currentInstrument == Instrument.GuitarBass)
			return 4;
		if (currentInstrument == Instrument.StringBass)
			return 4;

		// This throws for any instrument not listed, including every wind instrument and Piano.
		// Call it only for string instruments.
		throw new NotImplementedException("Invalid string instrument, or instrument not implemented.");
	}

	public int FingerspotsPerString() {//For fingering chart creation
		if (currentInstrument == Instrument.Violin)
			return 7;
		if (currentInstrument == Instrument.Cello)
			return 7;
		if (currentInstrument == Instrument.Viola)
			return 7;
		if (currentInstrument == Instrument.GuitarAcoustic)
			return 5;
		if (currentInstrument == Instrument.GuitarElectric)
			return 5;
		if (currentInstrument == Instrument.GuitarClassical)
			return 5;
		if (currentInstrument == Instrument.GuitarBass)
			return 5;
		if (currentInstrument == Instrument.StringBass)
			return 5;

		// This has the same instrument set as NumberOfStrings and throws the same way.
		throw new NotImplementedException("Invalid string instrument, or instrument not implemented.");
	}

	/// <summary>
	/// The result is a semitone shift that lowestNNForFingeringCharts adds to the sounds-vs-written
	/// transpose.
	/// </summary>
	public int InstrumentFingerChartOffset() {
		//This one needs a special offset
		if(currentInstrument == BuildMode.Instrument.TenorSax)
			return 5; //NN=77
		//Transpose octaves down for Tuba and Baritone
		if(currentInstrument == BuildMode.Instrument.Tuba || currentInstrument == BuildMode.Instrument.BaritoneSax)
			return 12;

		// Transpose octaves up for Piccolo because it's an octave lower than a recorder
		if(currentInstrument == BuildMode.Instrument.Piccolo)
			return -12;

		if(currentInstrument == BuildMode.Instrument.BassClarinet)
			return 12; //Music notation doesn't exist below E4, so this takes the lowest note to E3 like the rest of the instruments

		return 0;
	}

	public bool CurrentInstrumentUsesFingerings() {
		// Fingering charts are used by every instrument that is not stringed, not on the guitar
		// chart, not piano and not trombone.
		return !(CurrentInstrumentIsStringed() || CurrentInstrumentGuitarChart() || UsesKeyboard() || currentInstrument== Instrument.Trombone);
    }

	/// <summary>
	/// For instruments without fingerings, the lower bound is transposeNotesBelowNN, where 0 means
	/// never transpose. For the others, it is the first chart key minus (sounds-vs-written
	/// transpose + chart offset). For example, a first key of 60 with a transpose of 0 and an
	/// offset of 12 gives 48.
	/// </summary>
	public int lowestNNForFingeringCharts() {
		if(!CurrentInstrumentUsesFingerings()) {
			return transposeNotesBelowNN;
		}

		Dictionary<int, string> fst = FingeringChartBox.FingeringsFor(currentInstrument);
		int sound = InstrumentSoundsVsWrittenTranspose();
        int delta = InstrumentFingerChartOffset();
        // delta is how many semitones below written file for sound it is. so 12 would be transposed up for playback here.
        sound += delta;
        // The first key the dictionary enumerates is taken as the chart's lowest note. ElementAt
        // throws if the chart is empty.
        var k = fst.Keys.ElementAt(0);

        //This is a hack to account for the fact that we're shifting our fingering charts by one
        //Normally these would have a conflict, but clarinet is low, and the low note doesn't appear in our music,
        //so the overlap won't cause a problem.
        if(currentInstrument == Instrument.Clarinet) {
            k += 1;
        }

        if(currentInstrument == Instrument.Piccolo) {
            k += 2; //Shift up 2 semitones because piccolos sound an octave above recorders
        }

		return k - sound;
	}

	public int highestNNForFingeringCharts() {
        int maxOffsetCorrection = 0;
        if(currentInstrument == Instrument.Piccolo) {
            maxOffsetCorrection = 4; //Correct for the fact that the piccolo starts 2 semitones lower and we don't have notation below notes 63-65
        }

		if(!CurrentInstrumentUsesFingerings()) {
			// The Piccolo correction is subtracted on both paths, including from
			// transposeNotesAboveNN.
			return transposeNotesAboveNN - maxOffsetCorrection;
		} else {
			// The range covers one note per fingering entry. For example, a lowest note of 48 with
			// 30 fingerings gives 77, and for Piccolo 73.
			return lowestNNForFingeringCharts() + FingeringChartBox.fingerings.Count - 1 - maxOffsetCorrection;
		}
	}

	public GameObject GetFingeringChartPrefab() {
		return fingeringChartPrefab;
	}

    public GameObject GetFingeringChartSinglePrefab() {
        return fingeringChartScorePagePrefab;
    }

	public string SuffixForInstrument() {
		if(suffixForALZ) {
			// For example, GuitarBass gives "_guitarbass", or "_ALZ_guitarbass" when suffixForALZ
			// is set.
			return "_ALZ_" + currentInstrument.ToString().ToLower();
		} else {
			return "_"+currentInstrument.ToString().ToLower();
		}
	}

	public string FlurryAnalyticsKeyForInstrument() {
		return _FlurryKeyAmplify;
	}

	public Clef ClefForInstrument() {
		return _ClefForInstrument;
	}

	public bool CurrentInstrumentIsStringed() {
		return _CurrentInstrumentIsStringed;
	}

	public bool CurrentInstrumentGuitarChart() {
		return _UseGuitarFingeringChart;
	}

	public bool UsesKeyboard() {
		return currentInstrument == Instrument.Piano;
	}

	//Staff position is a high int that we can use to calculate line placement on the staff
	public int StaffPositionForTopLineOfCurrentStaff() {
		Clef c = ClefForInstrument();
		if(c == Clef.TrebleG4) {
			// The results are 47 for both treble clefs, 41 for alto and 35 for bass. Both treble
			// clefs share one top line because 8va affects only pitch, not line placement.
			return (2 * 28 - 9);
		}

		if(c == Clef.Treble8VAG4) {
			return (2 * 28 - 9);
		}

		if(c == Clef.AltoC4) {
			return (2 * 26 - 11);
		}

		if(c == Clef.BassF3) {
			return (2 * 25 - 15);
		}

		throw new NotImplementedException("Missing data for clef: " + c);
	}

	public string DressingRoomScene() {
		// Only the GuitarLesson build uses the guitar scenes. Every other build mode, including
		// NoteRacer, gets the recorder scenes.
		return buildMode == BuildTypeMode.GuitarLesson ? "DressingRoomGuitar" : "DressingRoomRecorder";
	}

	public string ShowcaseScene() {
		return buildMode == BuildTypeMode.GuitarLesson ? "ShowcaseGuitar" : "ShowcaseRecorder";
	}

	public string TitleScene() {
		return buildMode == BuildTypeMode.GuitarLesson ? "TitleiOSGuitar" : "TitleiOSRecorder";
	}

	//Used in the Dressing Rooms scene, for instance, to get us to the best tuning game for the instrument
	public string TuningGameScene() {
		// Any instrument not listed, including the non-bass guitars, uses the generic
		// "TuningGame".
		switch (currentInstrument) {
			case Instrument.Cello:
				return "TuningGameCello";
			case Instrument.GuitarBass:
				return "TuningGameBassGuitar";
			case Instrument.StringBass:
				return "TuningGameStringBass";
			case Instrument.Viola:
				return "TuningGameViola";
			case Instrument.Violin:
				return "TuningGameViolin";
			default:
				return "TuningGame";
		}
	}

    public static void SetBuildMode(BuildMode buildMode) {
        instance = buildMode;
    }
}
