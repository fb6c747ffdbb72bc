/*
 * A note box on a fingering chart that scales its chart size by scaleForChart, sets a piano image
 * texture to match its note, and plays that note when tapped. It can also replace the inherited
 * touch area with a separately sized override rectangle. The rectangle used by clickedAtPoint and
 * the one drawn by the yellow editor gizmo are built the same way: centered horizontally on the
 * object, with the top edge at the y offset and extending down by the height.
 */
using UnityEngine;

public class FingeringChartBoxSingle : FingeringChartBox {




	public Renderer specialPianoImage;
	public bool useOverrideTouch;

	public Texture2D[] specialPianoTextures;
	public int specialPianoOffset;

	public float chartWidth = 6.5f;
	public float chartHeight = 20.5f;
	public float chartYOffset = 20.5f;


	public float scaleForChart = 1f;

	public float overrideTouchableWidth = 20;
	public float overrideTouchableHeight = 20;
	
	public float overrideTouchableYOffset = 20;
	


	protected override void Start() {
		base.Start();

		if(SingletonScript<BuildMode>.i.UsesKeyboard()) {
		}

	}
	
	
	public override float ChartWidth() {
		return chartWidth * scaleForChart;
	}
	public override float ChartHeight() {
				return chartHeight * scaleForChart;
	}
	
	protected override void UpdateImage() {
		
		if(specialPianoImage != null) {
			int relevantNote = note.numericalNoteAudio;
			int offsetNote = (relevantNote - specialPianoOffset);
			// Textures are indexed from specialPianoOffset. With an offset of 40, a note whose
			// numericalNoteAudio is 43 uses element 3. A note outside the array's range throws
			// here.
			specialPianoImage.material.mainTexture = specialPianoTextures[offsetNote];
		}
		
		base.UpdateImage();
	}

	public override void EndTouch (float duration)
	{
		if(InputManager.swallowInput) return;
		// Other touch handlers in this document that check the shared swallowInput flag return
		// early, so one tap plays only one note.
		InputManager.swallowInput = true;
		
		SingletonScript<NotePlayer>.i.PlayNotation(0.5f, note, true, 1);
	}



public override float ChartYOffset ()
{
	// The offset is negated, so the chart's top edge sits below the object. With the defaults it
	// is 20.5 units below. The override offset used in clickedAtPoint and the gizmo is not
	// negated.
	return -chartYOffset * scaleForChart;
}

	
	protected void OnDrawGizmos() {
		Gizmos.color = Color.yellow;
		
		float realChartWidth = ChartWidth();
		float realChartHeight = ChartHeight();
		float realYOffset = ChartYOffset();


		if(useOverrideTouch) {


			realChartWidth = overrideTouchableWidth * scaleForChart;
			realChartHeight = overrideTouchableHeight  * scaleForChart;
			realYOffset = overrideTouchableYOffset * scaleForChart;
		}

		
		// The rectangle is in local units, with its bottom at the offset minus the height. With
		// the defaults (width 6.5, height 20.5, offset -20.5, scale 1) it spans y from -41 to
		// -20.5. Only its center is shifted by the transform.
		Rect chartRect = new Rect(-realChartWidth / 2, realYOffset - realChartHeight, realChartWidth, realChartHeight);
		Gizmos.DrawWireCube(new Vector2(transform.position.x, transform.position.y + chartRect.center.y), new Vector3(chartRect.width, chartRect.height, 1));
	}
	

	public override bool clickedAtPoint (Vector3 p)
	{
		// Without the override, the inherited touch test applies.
		if(!useOverrideTouch) {
			return base.clickedAtPoint(p);
		}
		
		float realChartWidth = overrideTouchableWidth * scaleForChart;
		float realChartHeight = overrideTouchableHeight  * scaleForChart;
		float realYOffset = overrideTouchableYOffset * scaleForChart;
		
		// This is the gizmo's rectangle placed in world space. With the default override sizes (20
		// by 20, offset 20, scale 1) at the origin, it covers x from -10 to 10 and y from 0 to 20.
		Rect chartRect = new Rect(transform.position.x + (-realChartWidth / 2), transform.position.y + realYOffset - realChartHeight, realChartWidth, realChartHeight);

		return chartRect.Contains(p);
	}
}
