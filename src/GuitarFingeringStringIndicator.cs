/*
 * A string highlight whose touch and gizmo rectangle is sized from the two string end points
 * passed to Setup. It inherits tap handling and lifetime from GuitarFingeringIndicator.
 */
using UnityEngine;

public class GuitarFingeringStringIndicator : GuitarFingeringIndicator {

	public float width = 2;
	public float height = 2;

	public void Setup(Vector3 left,  Vector3 right, float radius) {
		height = (radius * 2f);
		
		// Ends at x 0 and 30 with radius 0.8 give a width of 31.6 and a height of 1.6.
		width = (right.x - left.x) + (radius * 2);
	}

	public override bool clickedAtPoint (Vector3 p)
	{
		float realChartWidth = width;
		float realChartHeight = height;
		
		
		// The rectangle's lower left corner is offset from the object's position by half the
		// height on both axes.
		Rect chartRect = new Rect(transform.position.x - realChartHeight / 2, transform.position.y - realChartHeight / 2, realChartWidth, realChartHeight);
		
		return chartRect.Contains(p);
	}
	

	protected void OnDrawGizmos() {
		Gizmos.color = Color.blue;
		
		float realChartWidth = width;
		float realChartHeight = height;
		
		Rect chartRect = new Rect(transform.position.x - realChartHeight / 2, transform.position.y - realChartHeight / 2, realChartWidth, realChartHeight);
		Gizmos.DrawWireCube(chartRect.center, new Vector3(chartRect.width, chartRect.height, 1));
	}
}
