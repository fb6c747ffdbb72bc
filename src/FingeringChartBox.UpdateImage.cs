/*
 * Fills in a box's chart from its note: the label, a top color picked from the note's audio
 * number, and then one of four drawing paths chosen by instrument family. The wind path maps each
 * character of a fingering string to a hole texture. The wind, trombone and string paths hide or
 * disable holes for later notes in a tie. The setup methods share the touchHoles, string renderers
 * and hole textures set on the box.
 */
using UnityEngine;
using System.Linq;
	
public partial class FingeringChartBox : Touchable {
	

	protected override void Start() {
		base.Start();

		// Recorded before any gold-bar animation, which scales from this value.
		originalScale = transform.localScale;
	}

	protected virtual void UpdateImage () {
		text.text = note.isLaterNoteInATie ? "..." : note.pitch;
		
		name = "<"+note.ToString()+" (In Tie?: "+note.isLaterNoteInATie+")>";
		
		// colored quad at the top, determined by the note's audio clip
		int n = note.numericalNoteAudio; 
		// Both palettes hold 8 colors, so n = 10 picks index 2.
		Color noteColor = colors[n % colors.Length];
		if (SingletonScript<BuildMode>.i.useSubduedColors)
			noteColor = greyColors[n % greyColors.Length];
		// The palettes store 0–255 values; dividing maps them into Unity's 0–1 range, so 173
		// becomes about 0.68.
		colorableRenderer.material.color = new Color(noteColor.r / 255f, noteColor.g / 255f, noteColor.b / 255f);
		if (!note.QuarterNoteOrLonger() && contents != null)
			contents.SetActive(false);
		
		// grab the arrays, find the note index of the current note
		// index into the actual array
		// make the indexed item black, everything else white

		if (SingletonScript<BuildMode>.i.CurrentInstrumentIsStringed()) {
			SetupStringInstrument(n);
		} else if (SingletonScript<BuildMode>.i.UsesKeyboard()) {
			// skip
		} else if (SingletonScript<BuildMode>.i.CurrentInstrumentGuitarChart()) {
			SetupGuitarInstrument(note.numericalNote);
		} else if (SingletonScript<BuildMode>.i.currentInstrument == BuildMode.Instrument.Trombone) {
			SetupTrombone(n);
		} else {
			string str;
			int instOffset= SingletonScript<BuildMode>.i.InstrumentFingerChartOffset();
			n += instOffset;
			fingerings.TryGetValue(n, out str);
			if (str == null) {
				Debug.LogWarning("Missing note for: "+n+" inst: "+SingletonScript<BuildMode>.i.currentInstrument);
			}

			// A missing entry is logged and replaced by a run of '3's, so every hole draws texture
			// 3 unless remapped below.
			str = str ?? "33333333333333333333333333333";
			
			for (int st = 0; st < touchHoles.Length; st++)
			{
				if (note.isLaterNoteInATie) {
					touchHoles[st].enabled = false;
					continue;
				}

				// The string must cover every touch hole; a shorter table entry stops the update
				// with an exception.
				if ((str.Length <= st) || (st < 0)) {
					NativeCodeManager.LogWarning("Index i: "+st+" invalid for string: "+str+ " on note: "+note.ToString());
					throw new System.IndexOutOfRangeException("Index i: "+st+" invalid for string: "+str + " on note: "+note.ToString());
				}
				// Characters past '9' keep counting, so ':' gives 10 and '>' gives 14.
				int texIndex = (str[st]- '0');
				if (texIndex < 0 || texIndex >= holeTextures.Length) {
					NativeCodeManager.LogWarning("holeTextures index: "+texIndex+" invalid for note: "+note.ToString());
					throw new System.IndexOutOfRangeException("holeTextures index: "+texIndex+" invalid for note: "+note.ToString());
				}

				if ((SingletonScript<BuildMode>.i.currentInstrument == BuildMode.Instrument.Clarinet) 
					|| (SingletonScript<BuildMode>.i.currentInstrument == BuildMode.Instrument.BassClarinet)) {
					// Each clarinet hole owns two textures starting at its key entry: '1' picks
					// the entry, '0' the one after, so with key 14 a '0' gives 15.
					texIndex = 1 - texIndex + clarinetMasterKey[st];
				}

				if ((SingletonScript<BuildMode>.i.currentInstrument == BuildMode.Instrument.Bassoon)) {
					// Bassoon hole st uses textures 2·st and 2·st+1; hole 3 gets 6 for '1' and 7
					// for '0'.
					texIndex = 1 - texIndex + (st*2);
				}

				if ((SingletonScript<BuildMode>.i.currentInstrument == BuildMode.Instrument.Oboe)) {						
					texIndex = 1 - texIndex + oboeMasterKey[st];
				}


				// Hole 24 is the last of the 25 clarinet holes; only its enabled flag is cleared,
				// and its texture is still set below.
				if ((SingletonScript<BuildMode>.i.currentInstrument == BuildMode.Instrument.Clarinet) && (st == 24)) {
					touchHoles[st].enabled = false;
				}

				touchHoles[st].material.mainTexture = holeTextures[texIndex];
			}

		}
	}
	public void SetupTrombone(int nn) {
		string t = "7654321765432154321432132132321";
		// Notes from 40 upward index the digit table; notes outside it keep v at 0 after the
		// warning.
		int ti = nn - 40;
		int v = 0;
		if (ti >= 0 && ti < t.Length) {
			v = int.Parse(string.Empty+t[ti]) - 1;
		} else {
			NativeCodeManager.LogWarning("Note out of range for trombone: "+note.ToString());
		}
		
		if (contents != null)
			contents.GetComponent<Renderer>().material.mainTexture = holeTextures[v];
		
		for (int i = 0; i < touchHoles.Length; i++) {
			if (note.isLaterNoteInATie) {
				touchHoles[i].gameObject.SetActive(false);
				continue;
			}

			// Only the touch hole at index v turns black and shows its text.
			touchHoles[i].material = v == i ? blackStringMat : whiteStringMat;
			touchHoles[i].gameObject.GetComponentInChildren<TextMesh>().gameObject.SetActive(v == i);
		}


	}
	public Material blackStringMat;
	public Material whiteStringMat;
	public void SetupStringInstrument(int nn) {

		int ppls =  SingletonScript<BuildMode>.i.FingerspotsPerString();
		int firstNN = SingletonScript<BuildMode>.i.CurrentInstrumentFirstNN();
		
		int inst_note_index = nn - firstNN; //gets the instrument appropriate index
		// With 5 spots per string, an index of 7 gives string 1, then index 6 and spot 1, lighting
		// hole 6; an index of 5 gives spot -1, the open string.
		int instr_string = (inst_note_index)/ppls;
		inst_note_index--;
		int which_spot = inst_note_index - instr_string*ppls; 
		
		// Clamped after which_spot is computed, so the clamp limits only the string coloring.
		instr_string = Mathf.Min(instr_string,SingletonScript<BuildMode>.i.NumberOfStrings()-1); //gets the instrument appropriate string
		// fingers are all the way up.
		for (int i = 0; i < touchHoles.Length; i++)	{
			if (touchHoles[i] == null)
				continue;

			if (note.isLaterNoteInATie) {
				touchHoles[i].enabled = false;
				continue;
			}

			// A note on the first spot of a string (spot -1 here) is that string played open, with
			// no finger; the spot past the top string has no string of its own and lights the top
			// string's last hole.
			if ((which_spot == -1) && (inst_note_index + 1 < SingletonScript<BuildMode>.i.NumberOfStrings()*ppls))
				touchHoles[i].enabled = false;
			else {
				touchHoles[i].enabled = i == inst_note_index;
			}
		}

		for (int i = 0; i < colorableViolinStrings.Length; i++) {
			colorableViolinStrings[i].material = i == instr_string ? blackStringMat : whiteStringMat;	
		}

	}
	
	public void SetupGuitarInstrument (int nn) {
		int fingerspotspersring =  SingletonScript<BuildMode>.i.FingerspotsPerString();
		int firstnn = SingletonScript<BuildMode>.i.CurrentInstrumentFirstNN();
		int instr_note_index = nn - firstnn; //gets the instrument appropriate index

		// For example, index 19 becomes 20 before the string split.
		if ((SingletonScript<BuildMode>.i.currentInstrument != BuildMode.Instrument.GuitarBass) && (instr_note_index > 18))
			instr_note_index++; //adjust for octave offset in guitar.
		
		int instr_string = (instr_note_index)/fingerspotspersring;
		int which_spot = instr_note_index % fingerspotspersring;

		int maxString = 5;
		if (SingletonScript<BuildMode>.i.currentInstrument == BuildMode.Instrument.GuitarBass)
			maxString = 3;

		// Notes past the last string stay on it, with the spot pushed 5 further.
		if (instr_string > maxString)
		{
			instr_string = maxString;
			which_spot += 5;
			
		}
		// fingers are all the way up.
		for (int i = 0; i < touchHoles.Length; i++)	{
			if (touchHoles[i] == null)
				continue;
			
			if (which_spot == 0)
				touchHoles[i].enabled = false;
			else {
				// Unlike the string path, the lit hole is chosen by the full note index, not the
				// spot; spot 0 leaves every hole off.
				touchHoles[i].enabled = i == instr_note_index;
			}
		}
		
		for (int i = 0; i < colorableViolinStrings.Length; i++) {
			colorableViolinStrings[i].material = i == instr_string ? blackStringMat : whiteStringMat;	
		}
		
	}
	
	public Renderer[] colorableViolinStrings;

	public GameObject contents;
	Vector3 originalScale;

	public float boxHeight;
}
