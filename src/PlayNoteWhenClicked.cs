/*
 * A touchable that builds a note from its name on Start and plays it when a touch ends. Its hit
 * area is a box offset from the object's position.
 */
using UnityEngine;


public class PlayNoteWhenClicked : Touchable
{
	public string noteName;
	public SongParser.Note note;
	
	
	
	public float boxHeight;
	public float boxWidth;
	public float offsetX;
	public float offsetY;

	
	protected override void Start()
	{
		base.Start();
		note = SongParser.Note.CreateNote(noteName);
	}
	
	public override void EndTouch(float duration)
	{
		// Marks the input as consumed before the note plays.
		InputManager.swallowInput = true;
		SingletonScript<NotePlayer>.i.PlayNotation(1.5f, note);
	}
	
	public virtual float ChartHeight()
	{
		return boxHeight;
	}
	
	
	/// <summary>
	/// The box hangs down from the offset point. With the object at y 5, offsetY 0 and height 2,
	/// the box covers y 3 to 5.
	/// </summary>
	public override bool clickedAtPoint(Vector3 p)
	{
		float w = boxWidth;
		float h = boxHeight;
		Rect r = new Rect(transform.position.x + offsetX,transform.position.y + offsetY - h,w,h);
		return r.Contains(p);
	}
	
	public virtual float ChartWidth() 
	{
		return boxWidth;
	}

	protected void OnDrawGizmos()
		{
	        Gizmos.color = Color.blue;
		
			float w = ChartWidth();
			float h = ChartHeight();
			Rect r = new Rect(offsetX ,offsetY - h,w,h);
			Gizmos.DrawWireCube(r.center + new Vector2(transform.position.x, transform.position.y), new Vector3(r.width, r.height,1f));
		
	}
	
	
	
	
}
