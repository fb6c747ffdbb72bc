/*
 * Shows a centred row of note boxes for the Note Racer UI and forwards the Done, Skip and
 * infinite-fuel buttons to NoteRacerGameManager. ShowNotes rebuilds the boxes and then fills them,
 * so FocusBox and MarkCorrect index boxes by slot and need an index below the last notesToShow.
 * Start shows the hide buttons only when cheat mode is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class NoteRacerCanvasManager : SingletonScript<NoteRacerCanvasManager> {
    public Transform noteBoxLocation;
    public GameObject noteBoxPrefab;
    public ProgressBarElement fuelBar;

    public Button[] hideButtons;

    public List<NoteRacerNoteBox> boxes = new List<NoteRacerNoteBox>();

    public void Start() {
        foreach(Button b in hideButtons) {
            b.gameObject.SetActive(NativeCodeManager.i.showCheatModeButton);
        }
    }

    public void FocusBox(int index) {
        boxes[index].Focus();
    }

    public void MarkCorrect(int index) {
        boxes[index].MarkCorrect();
    }

    public void ShowNotes(List<SongParser.Note> notes, int notesToShow, int startIndex) {
        CreateNoteBoxes(notesToShow);
        for (int i = startIndex; i < startIndex + notesToShow; i++) {
            // Wraps around the song. With 5 notes, startIndex 4 and notesToShow 3, it shows notes
            // 4, 0 and 1.
            SongParser.Note n = notes[i % notes.Count];
            boxes[i - startIndex].SetNote(n);
        }
    }

    public void RemoveBoxes() {
        foreach(Transform t in noteBoxLocation) {
            Destroy(t.gameObject);
        }
        // Destroyed children stay until the frame ends, but the list is emptied at once, so
        // indices restart at 0.
        boxes.Clear();
    }

    void CreateNoteBoxes(int count) {
        RemoveBoxes();
        for (int i = 0; i < count; i++) {
            GameObject box = Instantiate(noteBoxPrefab);
            box.transform.SetParent(noteBoxLocation);
            box.transform.localScale = Vector3.one;
            NoteRacerNoteBox gridBox = box.GetComponent<NoteRacerNoteBox>();
            gridBox.FadeIn();
            boxes.Add(gridBox);

            RectTransform rect = box.GetComponent<RectTransform>();
            float width = rect.sizeDelta.x + 10;
            // Centres the row with 10 pixels of spacing. A 90-pixel box gives width 100; with
            // count 3, xPos is -100 and the boxes sit at -100, 0 and 100.
            float xPos = (-width * count + width) / 2; //Get the beginning x position
            rect.localPosition = new Vector3(xPos + width * i, 0, 0);
        }
    }

    public void Done() {
        NoteRacerGameManager.i.Done();
    }

    public void Skip() {
        NoteRacerGameManager.i.NextNote();
    }

    public void ToggleInfFuel() {
        NoteRacerGameManager.i.ToggleInfFuel();
    }
}
