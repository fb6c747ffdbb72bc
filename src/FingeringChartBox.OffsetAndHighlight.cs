using UnityEngine;

public partial class FingeringChartBox : Touchable {

	/* This are the instrument spefic parts */
	public virtual float ChartYOffset() 
	{
		// Subclasses may override this. The box is drawn from this y downward by ChartHeight.
		return fixedOffset;
	}

	public float fixedOffset = 2.325f;
	
	public void SetHighlightColor(Color c) {
		outlineRenderer.material.color = c;
	}



}
