/*
 * Draws one note on a small staff inside a box. SetNote places the note head by its staff
 * position, shows the instrument's clef and any accidental, and adds ledger lines. FadeIn, Focus
 * and MarkCorrect animate the box as it appears, becomes the current note, and is answered.
 */
using UnityEngine;
using UnityEngine.UI;


public class NoteRacerNoteBox : Script 
{
	public Text noteText;
	public RectTransform note;
	public Image trebleClef;
	public Image bassClef;
	public Image altoClef;
	public Image sharp;
	public Image flat;

	public CanvasGroup cg;

	public Transform centerOfStaff;
	public float LedgerLineSpacing;
	float xOffsetForNote = 19.3f;
	public GameObject ledgerLinePrefab;

	RectTransform _rt;
	/// <summary>
	/// Fetches the RectTransform on first access and records startPos at that moment.
	/// </summary>
	public RectTransform rt
	{
		get
		{
			if (_rt == null)
			{
				_rt = GetComponent<RectTransform>();
				startPos = _rt.localPosition;
			}

			return _rt;
		}
	}

	[HideInInspector] public Vector3 startPos;

	public void SetNote(SongParser.Note n)
	{
		noteText.text = n.pitch;

		int notePositionOnStaff = n.CurrentClefStaffPosition();

		float centerPosY = 38.7f;
		float heightBetweenAnnotations = 6.5625f;
		// Each staff step is 6.5625 units above the centre at 38.7, so position 4 lands at 38.7 +
		// 26.25 = 64.95.
		note.anchoredPosition = new Vector2(xOffsetForNote, centerPosY + heightBetweenAnnotations * notePositionOnStaff);


		// Clef Selection
		BuildMode.Clef instrumentClef = BuildMode.i.ClefForInstrument();
		altoClef.gameObject.SetActive(instrumentClef == BuildMode.Clef.AltoC4);
		bassClef.gameObject.SetActive(instrumentClef == BuildMode.Clef.BassF3);
		// Treble is shown for both treble variants; any other clef value hides all three clefs.
		trebleClef.gameObject.SetActive(instrumentClef == BuildMode.Clef.TrebleG4 || instrumentClef == BuildMode.Clef.Treble8VAG4);

		// Accidental Selection
		sharp.gameObject.SetActive(n.accidental == SongParser.Note.Accidental.SHARP);
		flat.gameObject.SetActive(n.accidental == SongParser.Note.Accidental.FLAT);

		AddLedgerLines(notePositionOnStaff);
	}

	/// <summary>
	/// Bottom lines go at each even position from the note up to -10, so position -13 gets lines at
	/// -12 and -10, and anything above -10 gets none. Top lines go at each even position from the
	/// note down to 2, are parented to centerOfStaff, and are placed two steps lower. For example,
	/// position 5 gets lines for 4 and 2 at 51.825 and 38.7.
	/// </summary>
	public void AddLedgerLines(int notePositionOnStaff)
	{
		// Bottom
		for (int j = notePositionOnStaff; j <= -10; ++j)
		{
			if (j % 2 != 0) continue;

			var lineBottom = Instantiate(ledgerLinePrefab) as GameObject;
			lineBottom.name = "LedgerLineBottom: " + j;
			RectTransform lineBottomRT = lineBottom.GetComponent<RectTransform>();
			lineBottomRT.SetParent(transform, false);
			lineBottomRT.localScale = Vector3.one;

			float centerPosY = 38.7f;
			float heightBetweenAnnotations = 6.5625f;
			float y = j * heightBetweenAnnotations + centerPosY;
			lineBottomRT.anchoredPosition = new Vector3(xOffsetForNote, y);
		}

		// Top
		for (int i = notePositionOnStaff; i > 0; --i)
		{
			if (i % 2 != 0) continue;

			var line = Instantiate(ledgerLinePrefab) as GameObject;
			line.name = "LedgerLineTop: " + i;
			RectTransform lineRT = line.GetComponent<RectTransform>();
			lineRT.SetParent(centerOfStaff, false);
			lineRT.localScale = Vector3.one;

			float centerPosY = 38.7f;
			float heightBetweenAnnotations = 6.5625f;
			float y = (i - 2) * heightBetweenAnnotations + centerPosY;
			lineRT.anchoredPosition = new Vector3(xOffsetForNote, y);
		}
	}

	public void FadeIn()
	{
		cg.alpha = 0;
		AddAnimation(0.8f, (alpha) => cg.alpha = alpha);
	}

	public void Focus()
	{
		// Grows the box from scale 1 to 1.7 over 0.3 s.
		AddAnimation(0.3f, (alpha) => rt.localScale = Vector3.one + Vector3.one * alpha * 0.7f);
	}

	/// <summary>
	/// Over 0.4 s the box shrinks from 1.7 back to 1 and drifts up to 200 units left or right along
	/// a throw arc. Its y starts at 5 with an upward speed of 1200 that slows by 9000 per second
	/// squared, peaking near 85 after about 0.13 s. The box fades out over the last quarter.
	/// </summary>
	public void MarkCorrect()
	{
		Vector3 currentPos = rt.localPosition;
		float endX = (Random.value - 0.5f) * 400f;

		float curY = 5;
		float yRate = 1200f;

		AddAnimation(0.4f, (alpha) => 
			{
				rt.localScale = Vector3.one + Vector3.one * (1 - alpha) * 0.7f;

				// Burst offscreen
				float x = Mathf.Lerp(currentPos.x, currentPos.x + endX, alpha);

				yRate -= 9000f * Time.deltaTime;
				curY += yRate * Time.deltaTime;

				rt.localPosition = new Vector3(x, curY);
				// The spin rate follows x, so boxes thrown further sideways turn faster.
				rt.Rotate(Vector3.forward, -x / 4f * Time.deltaTime);

				// Make disappear near the end
				if (alpha > 0.75f)
					cg.alpha = 1 - (alpha - 0.75f) * 4;
			});
	}
}
