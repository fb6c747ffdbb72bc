/*
 * Runs a guitar-chord minigame in three modes, with the mode taken from the loading context on
 * Awake. BeginFromStart shuffles three chords into a progression, and SwitchSelectedChord loads
 * each chord in turn. It binds the chord's six fingerings to string objects, then either draws the
 * answer markers (PickChord) or lays out a palette of draggable markers. UpdateGame raycasts the
 * mouse onto one layer to strum strings and onto another to drag markers. A dropped marker snaps
 * to the nearest string slot, is graded and is strummed. fingerArts tracks every marker under
 * fingerArtLocation, and Winnar advances the progression or wins after the last chord.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ChordGameManager : BaseGame {
    public enum ChordGameMode {
        PlaceFingerings,
        PickChord,
        HearChordPlaceFingers
    };

    public GUISkin skin;
    public ChordGameMode mode;
    public Texture2D game1Art;
    public Texture2D game2Art;
    public Texture2D game3Art;
    public GameObject[] allStringObjects;
    public GameObject leftOfNeck;
    public Rect nextRect;
    public Rect backButtonRect;
    public Transform[] fingerYPositions;
    public GameObject[] fingerArtPrefabs;
    public Transform fingerArtLocation;
    /// <summary>
    /// Holds palette and placed markers alike. Grading, strumming and victory counting all iterate
    /// it, and ClearFingerings empties it.
    /// </summary>
    private List<PlacedFingerPosition> fingerArts = new List<PlacedFingerPosition>();
    public string selectedChordName;
    public ChordList.Chord selectedChord;
    public int corrects;
    public int incorrects;
    Camera cam;
    public Texture2D playButton;
    public float xOffsetFingerPositions = -2f;
    public float fingerArtSpacing = -20f;
    /// <summary>
    /// Shuffled chord order; currentChordIndex indexes into it.
    /// </summary>
    List<string> chordProgression;
    /// <summary>
    /// Fixed top-to-bottom order of the PickChord buttons.
    /// </summary>
    List<string> sortedChordsForButton;
    int currentChordIndex;
    /// <summary>
    /// Marker being dragged. While it is set, strings under the cursor are not strummed.
    /// </summary>
    PlacedFingerPosition grabbed;
    public AudioClip mode01AudioIntro;
    public AudioClip mode02AudioIntro;
    public AudioClip mode03AudioIntro;
    /// <summary>
    /// Strings already sounded in the current sweep, so holding the mouse on one plays it only once
    /// until StrumEnded resets the list.
    /// </summary>
    List<Strummable> strummed = new List<Strummable>();
    /// <summary>
    /// A name's index here picks its prefab in fingerArtPrefabs, so both arrays must share this
    /// order ("O" at 0, "X" at 6).
    /// </summary>
    private string[] fingerNames = new string[] {
            "O",
            "1",
            "2",
            "3",
            "4",
            "5",
            "X"
        };

    public override void EndGameSetup(EndGameUI eg) {
        if (mode == ChordGameMode.PlaceFingerings) {
            eg.gameIcon = game1Art;
        } else if (mode == ChordGameMode.PickChord) {
            eg.gameIcon = game2Art;
        } else if (mode == ChordGameMode.HearChordPlaceFingers) {
            eg.gameIcon = game3Art;
        }
    }

    public override void ShowHelpDialog ()
    {
        string msg = string.Empty;
        if (mode == ChordGameMode.PlaceFingerings) {
            msg = "Construct the finger chart for the chord displayed. Strum the strings to check your chord.";
        } else if (mode == ChordGameMode.PickChord) {
            msg = "Select the name of the chord shown on the finger board.";
        } else if (mode == ChordGameMode.HearChordPlaceFingers) {
            msg = "Construct the finger chart for the chord heard by pushing the blue button.";
        }
        SingletonDialog<MsgBox>.i.ShowOKMessage(msg);
    }

    // The mode is read on waking, so the first-visit help and intro clip that Start gives before
    // BeginFromStart are the mode's own.
    void Awake() {
        SingletonScript<LoadingManager>.i.GetContext("Mode", (v) => {
            mode = (ChordGameMode)(int)v;
        });
    }

    /// <summary>
    /// Camera.main is cached here because UpdateGame and the drag code use cam.
    /// </summary>
    public override void BeginFromStart() {
        cam = Camera.main;
        sortedChordsForButton = new List<string>(){"D7","G","C"};

        chordProgression = new List<string>();
        List<string> possibleChords = new List<string>(sortedChordsForButton);
        System.Random rnd = new System.Random();
        // Each pass moves one random remaining chord to the progression, so every chord appears
        // exactly once. From [D7, G, C], drawing index 1 takes G and leaves [D7, C].
        while(possibleChords.Count > 0){
            int randomIndex = rnd.Next(possibleChords.Count);
            string chord = possibleChords[randomIndex];
            possibleChords.RemoveAt(randomIndex);
            chordProgression.Add(chord);
        }
        SwitchSelectedChord(0);
    }

    /// <summary>
    /// The note name is "4" plus the string object's name, and position is shifted by the negated
    /// instrument transpose. For a string named A at position 3 with a transpose of 2, this calls
    /// CreateNote("4A", 1, ...).
    /// </summary>
    public static SongParser.Note GetNoteAt(string stringName, int fingerPosition) {

        int instrumentTranspose = -(SingletonScript<BuildMode>.i.InstrumentSoundsVsWrittenTranspose());
        return SongParser.Note.CreateNote("4"+stringName, fingerPosition + instrumentTranspose, false, SongParser.ForceAccidentalMode.Normal);
    }

    bool SwitchSelectedChord(int chordIndex) {

        // Clearing runs before the range check, so stepping past the last chord leaves the board
        // empty and keeps the previous selectedChord.
        ClearFingerings();
        if (chordIndex >= chordProgression.Count){
            return false;
        }
        currentChordIndex = chordIndex;
        selectedChordName = chordProgression[currentChordIndex];

        
        selectedChord = SingletonScript<ChordList>.i.GetChord(selectedChordName);
        // Strings are bound by index from low E to high E. allStringObjects must follow this
        // order, because GetFingeringForString matches on these objects.
        selectedChord.stringELow.correctStringObject = allStringObjects[0];
        selectedChord.stringA.correctStringObject = allStringObjects[1];
        selectedChord.stringD.correctStringObject = allStringObjects[2];
        selectedChord.stringG.correctStringObject = allStringObjects[3];
        selectedChord.stringB.correctStringObject = allStringObjects[4];
        selectedChord.stringEHigh.correctStringObject = allStringObjects[5];
        // Each string's Strummable gets its fingering, and the note is rebuilt from that string
        // object's name.
        foreach (ChordList.GuitarFingering gf in selectedChord.AllFingerings()) {
            Strummable strum = gf.correctStringObject.GetComponent<Strummable>();
            strum.gf = gf;
            gf.CreateNote();
        }

        // PickChord shows the answer for naming; the other modes start from the empty palette.
        if (mode == ChordGameMode.PickChord){
            DisplayChord(selectedChord);
        }
        else{
            DisplayDraggableFingeringsForChord(selectedChord);
        }
        return true;
    }

    /// <summary>
    /// A string sounds at the highest position among markers on it, or 0 with none. Markers at 1
    /// and 3 give position 3, and any "X" marker on the string mutes it.
    /// </summary>
    public void StrummedGameObject(GameObject stringGameObject) {
        if (stringGameObject == null) {
            return;
        }
        int maxFingerPosition = 0;
        foreach (PlacedFingerPosition fingerArt in fingerArts) {
            if (stringGameObject == fingerArt.placedOnStringObject) {
                maxFingerPosition = Mathf.Max(maxFingerPosition, fingerArt.fingerPosition);
                if (fingerArt.finger == "X") {
                    return;
                }
            }
        }
        Strummable s = stringGameObject.GetComponent<Strummable>();
        if (!strummed.Contains(s)) {
            SongParser.Note note = GetNoteAt(stringGameObject.name, maxFingerPosition);

            Debug.Log("Strum: "+stringGameObject.name+" at "+maxFingerPosition+" yields: "+note.ToString());
            SingletonScript<NotePlayer>.i.PlayNotation(note);
            s.Strum();
            strummed.Add(s);
        }
    }

    public void StrumEnded() {
        strummed = new List<Strummable>();
    }

    public bool CheckVictoryCondition() {
        corrects = 0;
        incorrects = 0;
        List<GameObject> stringsCounted = new List<GameObject>();
        foreach (PlacedFingerPosition fingerArt in fingerArts) {
            // Unplaced palette markers grade false, so they count as incorrect. Six correct
            // markers with six palette markers left gives 6 correct and 6 incorrect, which still
            // passes.
            if (GradePlacedFinger(fingerArt, false) && !stringsCounted.Contains(fingerArt.placedOnStringObject)) {
                stringsCounted.Add(fingerArt.placedOnStringObject);
                corrects++;
            }
            else {
                incorrects++;
            }
        }
        Debug.Log("Correct: " + corrects + " incorrect: " + incorrects);
        // Passes at six correct markers, one per string; a second correct marker on a string and
        // extra wrong markers count as incorrect but do not block the pass.
        return corrects >= 6;
    }

    public override AudioClip GetIntroClip()
    {
        if (mode == ChordGameMode.PlaceFingerings){return mode01AudioIntro;}
        else if (mode == ChordGameMode.PickChord){return mode02AudioIntro;}
        else return mode03AudioIntro;
    }

    public override void UpdateGame() {
        // While InputManager.swallowInput is set, no strumming or dragging happens this frame.
        if (InputManager.swallowInput) {
            return;
        }
            Vector3 mousePosition = Input.mousePosition;
            // Depth -cam z puts the mouse point on the z = 0 plane where markers sit, when the
            // camera is on negative z.
            Vector3 worldPos = cam.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, -cam.transform.position.z));
            if (Input.GetMouseButton(0)) {
                RaycastHit hit;
                Ray ray = cam.ScreenPointToRay(mousePosition);
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("StrummyThingy"))) {
                    if (grabbed == null) {
                        StrummedGameObject(hit.collider.gameObject);
                    }
                }
                else{
                    StrumEnded();
                }

            }
            if(Input.GetMouseButtonUp(0)){
                StrumEnded();
            }
        if(mode == ChordGameMode.PickChord){
            return;
        }
        if(Input.GetMouseButtonDown(0)){
                RaycastHit hit;
                Ray ray = cam.ScreenPointToRay(mousePosition);
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("DraggyThingy"))) {
                    grabbed = hit.collider.GetComponent<PlacedFingerPosition>();
                    // X and O palette markers stay in place and hand out a tracked copy to drag;
                    // the numbered markers move themselves and can be placed once each.
                    if(grabbed.makesMultiple){
                        GameObject newGrab = (GameObject)GameObject.Instantiate(grabbed.gameObject);
                        grabbed = newGrab.GetComponent<PlacedFingerPosition>();
                        grabbed.makesMultiple = false;
                        fingerArts.Add(grabbed);
                        grabbed.transform.parent = fingerArtLocation;
                    }
                }
                Debug.DrawLine(ray.origin, ray.origin + ray.direction * 10f);
            }

            // Snapping must run first so placedOnStringObject is set before grading, strumming and
            // the recount of corrects and incorrects.
            if (Input.GetMouseButtonUp(0)) {
                if (grabbed != null) {
                CheckFingerSnapping(grabbed);
                GradePlacedFinger(grabbed, true);
                StrummedGameObject(grabbed.placedOnStringObject);
                CheckVictoryCondition();
                grabbed = null;
            }
        }
        if (grabbed != null) {
            grabbed.transform.position = new Vector3(worldPos.x, worldPos.y, 0f);
        }
    }

    public void Winnar(){
        // Returns early while chords remain; after the last one the win, at full score, is
        // scheduled one second later.
        if (SwitchSelectedChord(currentChordIndex + 1)) {
            Debug.Log("Advanced to next chord");
            return;
        }
        AddDelayed(1f, ()=>{WinGame(1f, "ChordGame"+mode);});
    }
    public void CheckChordName(string chord) {
        if (selectedChordName == chord) {
            // The chord is played before Winnar switches away from it.
            SingletonScript<NotePlayer>.i.PlayChord(selectedChord, true);
            if (SingletonScript<SoundEffectManager>.i.cheer) AudioSourcex.PlayClip(SingletonScript<SoundEffectManager>.i.cheer);
            Winnar();
            // Mid-progression this redraws the chord Winnar just loaded; after the last chord it
            // redraws the final chord, which SwitchSelectedChord cleared, while the delayed win
            // waits.
            DisplayChord(selectedChord);
            corrects++;
        }else{
            if (SingletonScript<SoundEffectManager>.i.loseSound) AudioSourcex.PlayClip(SingletonScript<SoundEffectManager>.i.loseSound);
            incorrects++;
        }
    }
    public void DrawHelpButton()
    {
        float buttonWidth = 80;
        // Square button 5 units in from the bottom-left of the scaled base height.
        Rect helpRect = new Rect(5, ScalableUI.baseHeight - buttonWidth - 5, buttonWidth, buttonWidth);
        if (Button(helpRect, "?"))
        {
            ConsiderShowingHelpDialogAndVO();
        }
    }
    public override void DrawGUI() {
        GUI.skin = skin;
        ScalableUI.ScaleGUIToCenter();
        DrawHelpButton();
        string title = string.Empty;
        if (mode == ChordGameMode.PlaceFingerings) {
            title = "Build a Chord";
        } else if (mode == ChordGameMode.PickChord) {
            title = "Identify a Chord";
        }else if(mode == ChordGameMode.HearChordPlaceFingers){
            title = "Hearing Chords";
        }
        GUI.Label(new Rect(10,10,600,200), title, "Font35Left");
        if (mode == ChordGameMode.PlaceFingerings) {
            Texture2D chordImage = selectedChord.artwork;
            GUI.Label(new Rect(0,50,600 , 140), chordImage, "bigCenteredText");
        }
        if(SingletonScript<BuildMode>.i.buildMode == BuildMode.BuildTypeMode.GuitarLesson && GUI.Button(backButtonRect, "Done")) {
            // Shown only in guitar-lesson builds. It ends with the share of chords already passed,
            // so quitting on the second chord (index 1) scores 1/3.
            WinGame(currentChordIndex/3f, "ChordGame"+mode);
        }
        if (mode == ChordGameMode.PickChord) {
            float subY = 50;
            // Buttons stack 120 apart from y = 50, at 50, 170 and 290.
            foreach (string chordName in sortedChordsForButton) {
                ChordList.Chord buttonChord = SingletonScript<ChordList>.i.GetChord(chordName);
                if (Button(new Rect(150, subY, 290, 120), buttonChord.artwork, skin.GetStyle("InsetButton"))) {
                    CheckChordName(chordName);
                }
                subY += 120;
            }
            float buttonWidth = 175;
            if(GUI.Button(new Rect(295-buttonWidth/2, 410, buttonWidth, buttonWidth), playButton, "InvisibleButton")){
                SingletonScript<NotePlayer>.i.PlayChord(selectedChord, true);
            }
        }
        else{
            float buttonWidth = 175;
            if(GUI.Button(new Rect(225, 300, buttonWidth, buttonWidth), playButton, "InvisibleButton")){
                SingletonScript<NotePlayer>.i.PlayChord(selectedChord, true);
            }
            if (GUI.Button(new Rect(100, 600, 400, 70), "Check your answer")) {
                // Passing plays the chord and calls Winnar; failing only plays the deny sound.
                if (CheckVictoryCondition()) {
                    SingletonScript<NotePlayer>.i.PlayChord(selectedChord, true);
                    if (SingletonScript<SoundEffectManager>.i.cheer) AudioSourcex.PlayClip(SingletonScript<SoundEffectManager>.i.cheer);
                    Winnar();
                }
                else {
                    AudioSourcex.PlayClip(SingletonScript<SoundEffectManager>.i.menuDeny);
                }
            }
        }
    }

    /// <summary>
    /// c is used only for the null check; every chord gets the same six-marker palette.
    /// </summary>
    public void DisplayDraggableFingeringsForChord(ChordList.Chord c){
        if (c == null) {
            Debug.LogWarning("No chord found by name: " + selectedChordName);
            return;
        }
        ClearFingerings();

        List<float> fingerYPlacement = new List<float>();
        for (int i = 0; i < 6; i++) {
            fingerYPlacement.Add(i * this.fingerArtSpacing);
        }

        // The markers stack down from leftOfNeck in this order.
        DrawUnplacedFingering("1", leftOfNeck.transform, 0, false);
        DrawUnplacedFingering("2", leftOfNeck.transform, 1, false);
        DrawUnplacedFingering("3", leftOfNeck.transform, 2, false);
        DrawUnplacedFingering("4", leftOfNeck.transform, 3, false);
        DrawUnplacedFingering("X", leftOfNeck.transform, 4, true);
        DrawUnplacedFingering("O", leftOfNeck.transform, 5, true);
    }

    public void DrawUnplacedFingering(string fingerName, Transform xTransform, int placementIndex, bool makesMultiple) {
        ChordList.GuitarFingering gf = new ChordList.GuitarFingering();
        gf.finger = fingerName;
        int fingerArtIndex = -1;
        for(int i = 0; i < fingerNames.Length; i++){
            if(fingerName.Equals(fingerNames[i])){fingerArtIndex=i;}
        }
        // fingerName must be one of the names in fingerNames, or the index stays -1 and the lookup throws.
        GameObject prefab = fingerArtPrefabs[fingerArtIndex];
        // With fingerArtSpacing -20, placement index 3 sits 60 units below leftOfNeck.
        float yPlace = placementIndex * fingerArtSpacing;
        Vector3 pos = new Vector3(xTransform.position.x + xOffsetFingerPositions, yPlace + xTransform.transform.position.y, 0);
        GameObject newFinger = (GameObject)Instantiate(prefab, pos, Quaternion.Euler(0, 180, 0));
        PlacedFingerPosition newPlacedFinger = newFinger.GetComponent<PlacedFingerPosition>();
        newFinger.name = gf.finger;
        newPlacedFinger.finger = gf.finger;
        newPlacedFinger.placedOnStringObject = null;
        // A new fingering keeps its default position, so palette markers start at position 0.
        newPlacedFinger.fingerPosition = gf.position;
        newPlacedFinger.makesMultiple = makesMultiple;
        fingerArts.Add(newPlacedFinger);
        newFinger.transform.parent = fingerArtLocation;
    }

    /// <summary>
    /// Draws each fingering already on its string, so PickChord markers start out graded as placed.
    /// </summary>
    public void DisplayChord(ChordList.Chord c) {
        if (c == null) {
            Debug.LogWarning("No chord found by name: " + selectedChordName);
            return;
        }
        ClearFingerings();

        DrawFingering(c.stringELow, allStringObjects[0]);
        DrawFingering(c.stringA, allStringObjects[1]);
        DrawFingering(c.stringD, allStringObjects[2]);
        DrawFingering(c.stringG, allStringObjects[3]);
        DrawFingering(c.stringB, allStringObjects[4]);
        DrawFingering(c.stringEHigh, allStringObjects[5]);
    }

    public void ClearFingerings() {
        foreach (Transform child in fingerArtLocation) {
            // Destroy takes effect at frame end, but the list is emptied at once so later grading
            // sees no old markers.
            Destroy(child.gameObject);
        }
        fingerArts.Clear();
    }

    public void DrawFingering(ChordList.GuitarFingering gf, GameObject guitarString) {
        int fingerArtIndex = -1;
        for(int i = 0; i < fingerNames.Length; i++){
            if(gf.finger.Equals(fingerNames[i])){fingerArtIndex=i;}
        }
        GameObject prefab = fingerArtPrefabs[fingerArtIndex];
        Vector3 pos = GetFingeringPosition(gf, guitarString.transform.position.x);
        GameObject newFinger = (GameObject)Instantiate(prefab, pos, Quaternion.Euler(0, 180, 0));
        PlacedFingerPosition newPlacedFinger = newFinger.GetComponent<PlacedFingerPosition>();
        newFinger.name = gf.finger;
        newPlacedFinger.finger = gf.finger;
        newPlacedFinger.placedOnStringObject = guitarString;
        newPlacedFinger.fingerPosition = gf.position;
        fingerArts.Add(newPlacedFinger);
        newFinger.transform.parent = fingerArtLocation;
    }

    /// <summary>
    /// Without an override (-1), y comes from the row at gf.position, which must be a valid index;
    /// an override is measured from leftOfNeck's y.
    /// </summary>
    public Vector3 GetFingeringPosition(ChordList.GuitarFingering gf, float x, float positionOverride = -1) {
        Transform t = fingerYPositions[gf.position];
        float y = positionOverride == -1 ? t.position.y : positionOverride + leftOfNeck.transform.position.y;
        return new Vector3(x + xOffsetFingerPositions, y, 0f);
    }
    public float snapDistance = 2.0f;

    /// <summary>
    /// Checks every string-by-row slot. The strict comparison keeps the first slot found on a tie,
    /// favouring earlier strings and rows. With snapDistance 2, a marker 1.5 away snaps and takes
    /// that slot's row index and string; one 2.5 away is detached.
    /// </summary>
    public void CheckFingerSnapping(PlacedFingerPosition placedFingerPosition) {
        if (placedFingerPosition == null) {
            return;
        }
        Vector3 closest = placedFingerPosition.transform.position;
        float closestDist = float.MaxValue;
        int closestFingerIndex = -1;
        GameObject closestStringObject = null;

        foreach (GameObject stringGameObject in allStringObjects) {
            float x = stringGameObject.transform.position.x;
            int index = 0;
            foreach (Transform yt in fingerYPositions) {
                Vector3 pos = new Vector3(x + xOffsetFingerPositions, yt.position.y, 0);
                float dist = (pos - placedFingerPosition.transform.position).magnitude;
                if (dist < closestDist) {
                    closest = pos;
                    closestDist = dist;
                    closestFingerIndex = index;
                    closestStringObject = stringGameObject;
                }
                index++;
            }
        }
        if (closestDist <= snapDistance) {

            placedFingerPosition.transform.position = closest;
            placedFingerPosition.fingerPosition = closestFingerIndex;
            placedFingerPosition.placedOnStringObject = closestStringObject;
        }
        else {
            placedFingerPosition.placedOnStringObject = null;
        }
    }

    /// <summary>
    /// A marker is correct only when it sits on a string whose fingering has the same finger name
    /// and position.
    /// </summary>
    public bool GradePlacedFinger(PlacedFingerPosition placedFingerPosition, bool playSound) {
        if (placedFingerPosition == null || placedFingerPosition.placedOnStringObject == null) {
            return false;
        }
        ChordList.GuitarFingering correctFingering = GetFingeringForString(placedFingerPosition.placedOnStringObject);
        if(correctFingering == null){
            Debug.Log("No correct fingering found for the string you placed this on: " + placedFingerPosition.finger + " at " + placedFingerPosition.fingerPosition);
            return false;
        }
        return correctFingering.finger == placedFingerPosition.finger && correctFingering.position == placedFingerPosition.fingerPosition;
    }

    /// <summary>
    /// Matches by object identity; returns null for a string the current chord does not bind.
    /// </summary>
    public ChordList.GuitarFingering GetFingeringForString(GameObject stringObject) {
        foreach (ChordList.GuitarFingering gf in selectedChord.AllFingerings()) {
            if (gf.correctStringObject == stringObject) {
                return gf;
            }
        }
        return null;
    }
}
