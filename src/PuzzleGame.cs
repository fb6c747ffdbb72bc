/*
 * A drag-and-drop matching game. Pieces are shuffled at the start, the mouse drags objects on a
 * dedicated layer, and each release scores every piece by its distance to its destination. Pieces
 * within snapDistance snap onto their destination and mark it with the success material; the
 * others get the fail material. The Continue button scores silently and ends the game with the
 * fraction of correct pieces. BeginFromStart must run before UpdateGame, because it sets the
 * camera that UpdateGame uses.
 */
using UnityEngine;
 
public class PuzzleGame : BaseGame {
	public Puzzle[] pieces;
	public Material successMat;
	public Material failMat;
	public float snapDistance = 50;
	public Transform grabbed;
	private Camera c;
	public GUISkin skin;
	
	public Texture2D gameIcon;
	
	public override void EndGameSetup(EndGameUI eg)
	{   
		eg.gameIcon = gameIcon;
	}
	 
	public override void ShowHelpDialog()
	{
		if(SingletonScript<BuildMode>.i.buildMode == BuildMode.BuildTypeMode.GuitarLesson)
        {
            var message = "Drag the part names to the appropriate locations.";
            SingletonDialog<MsgBox>.i.ShowOKMessage(message);
        }
        else
        {
            var message2 = "Drag the instrument parts and their names to the appropriate locations.";
            SingletonDialog<MsgBox>.i.ShowOKMessage(message2);
        }
	}
	
	[System.Serializable] 
	public class Puzzle
	{
		public GameObject target;
		public GameObject destination;
	}
	
	public override void BeginFromStart()
	{
		c = Camera.main;
		
		foreach(Puzzle p in pieces)
		{
			// Swaps each piece with a random piece, which may be itself, so a piece can stay where
			// it started.
			GameObject other = pieces[Random.Range(0,pieces.Length)].target;
			
			Vector3 old = p.target.transform.position;
			p.target.transform.position = other.transform.position;
			other.transform.position = old;
		}
	}
	
	int piecesCorrect;
	
	public void Winnar()
	{
		// The score is a fraction: 3 of 4 pieces correct gives 0.75. It uses the count from the
		// most recent CheckEm call.
		WinGame((float)piecesCorrect/(float)pieces.Length, "PuzzleGameScore");
	}
	
	public float CheckEm(bool playSound)
	{
		piecesCorrect = 0;
		
		foreach(Puzzle p in pieces)
		{
			float dist = Vector3.Distance(p.target.transform.position,p.destination.transform.position);
			if(dist <= snapDistance)
			{
				p.target.transform.position = p.destination.transform.position + new Vector3(0,0,-0.001f);
				p.destination.GetComponent<Renderer>().material = successMat;
				piecesCorrect ++;
				// A snapped piece is left 0.001 from its destination, which is under the 0.01
				// guard, so pieces that are already placed stay silent on later checks.
				if(dist > 0.01f && SingletonScript<SoundEffectManager>.i.happyBellSound)
				{
					AudioSourcex.PlayClip(SingletonScript<SoundEffectManager>.i.happyBellSound);
				}
			}
			else
			{
				p.destination.GetComponent<Renderer>().material = failMat;	
			}
		}
		
		// The cheer needs every piece correct and playSound set, so the Continue button's check
		// never cheers.
		if(piecesCorrect >= pieces.Length && playSound &&
		   SingletonScript<SoundEffectManager>.i.cheer)
		{
			AudioSourcex.PlayClip(SingletonScript<SoundEffectManager>.i.cheer);	
		}
		
		
		return piecesCorrect;
	}
	
	public override void UpdateGame ()
	{
		Vector3 pos = Input.mousePosition;
		// When the camera sits at negative z, this depth reaches the z = 0 plane, where dragged
		// pieces are kept.
		Vector3 wpos = c.ScreenToWorldPoint(new Vector3(pos.x, pos.y, -c.transform.position.z));

		if(Input.GetMouseButtonDown(0))
		{
			RaycastHit hit;
			Ray r = c.ScreenPointToRay(pos);
			// Only colliders on the DraggyThingy layer can be grabbed.
			if(Physics.Raycast(r, out hit,Mathf.Infinity, 1 << LayerMask.NameToLayer("DraggyThingy"))) 
			{ 
				grabbed = hit.collider.transform;
			}
            Debug.DrawLine(r.origin, r.origin + r.direction*10);
		}

		if(Input.GetMouseButtonUp(0))
		{
			// Scoring only when something was released avoids checks on clicks in empty space.
			if(grabbed != null)
			{
				grabbed = null;
				CheckEm(true);
			}
		}
		
		if(grabbed != null)
		{
			grabbed.position = new Vector3(wpos.x, wpos.y, 0);
		}
	}

	public override void DrawGUI ()
	{
		GUI.skin = skin;
		ScalableUI.ScaleGUIToCenter();
		DrawHelpButton();
		
		if(GUI.Button(new Rect(716,657,280,101),"Continue"))
		{
			// Winnar then reads the piecesCorrect value that this call has just set.
			float count = CheckEm(false);
			Debug.Log("Count: " + count + " of " + pieces.Length);
			Winnar();
		}
	}
}
