/*
 * Shows the end-of-game score screen. Setup stores the score and animates drawScore from 0 up to
 * it over 1.4 seconds. It also plays a bell and, for scores of at least 0.95, a cheer one second
 * later. OnGUI draws the heading, the game icon and a lozenge bar filled to drawScore, plus Play
 * Again and Continue buttons.
 */
using UnityEngine;

public class EndGameUI : SingletonScript<EndGameUI>
{
	public GUISkin skin;
	public Texture2D background;

	public float xInset = 20;
	public float yInset = 10;
	public float lozengeHeight = 40;

	float score;
	public Texture2D emptyLozenge;
	public Texture2D fullLozenge;
	public Texture2D gameIcon;
	float drawScore;

	public void Setup( float score )
	{
		this.score = score;

		// Reset the audio session category to play regardless of headphone status
		NativeCodeManager.ResetAudioSessionCategory();

		AddAnimation( 1.4f, delegate( float alpha )
		{
			// Eases the displayed score from 0 toward score as alpha goes from 0 to 1.
			drawScore = Mathfx.Hermite( 0f, score, alpha );
		}
		);

		if ( SoundEffectManager.i.happyBellSound )
			AudioSourcex.PlayClip( SoundEffectManager.i.happyBellSound );

		Debug.Log( "Score for this game: " + score );

		if ( this.score >= 0.95f )
		{
			AddDelayed( 1.0f, 
				delegate
				{
					AudioSourcex.PlayClip( SoundEffectManager.i.cheer );
				}
			);
		}
			
	}

	public void Start()
	{
		MainMenuManager.i.FadeOut();
		NativeCodeManager.i.AskForReview(false);
	}

	public void OnGUI()
	{
		GUI.skin = skin;
		GUI.DrawTexture( new Rect( 0, 0, Screen.width, Screen.height ), background );
		ScalableUI.ScaleGUIToCenter();

		float gameIconWidth = 400f;


		float leftEdge = ( ScalableUI.baseWidth - gameIconWidth ) / 2;

		GUI.DrawTexture( new Rect( leftEdge, 200, gameIconWidth, gameIconWidth ), gameIcon );
		GUI.color = new Color( 1, 1, 1, 1 );

		// The heading congratulates only at 1.0 or more, while the cheer needs 0.95.
		GUI.Label( new Rect( 0, 20, ScalableUI.baseWidth, 160 ), score < 1.0f ? "Maybe next time!" : "CONGRATULATIONS!!!", "bigCenteredText" );
		
		float wide = gameIconWidth - 2 * xInset;
		float left = leftEdge + xInset;

		// The bar sits inside the bottom of the icon: 200 + 400 - 10 - 40 = 550 with the defaults.
		float lozengeTop = 200 + gameIconWidth - yInset - lozengeHeight;


		GUI.DrawTexture( new Rect( left, lozengeTop, wide, lozengeHeight ), emptyLozenge );

		// Clamping keeps the bar within the empty lozenge even if the score exceeds 1.
		drawScore = Mathf.Clamp01( drawScore );

		float filledWide = drawScore * wide;

		// The texture coordinates crop rather than squash the full lozenge. For example, 0.5 shows
		// its left half over 180 of the 360 px width.
		GUI.DrawTextureWithTexCoords( new Rect( left, lozengeTop, filledWide, lozengeHeight ), fullLozenge, new Rect( 0, 0, drawScore, 1 ) );

		if ( GUI.Button( new Rect( 100, 613, 280, 101 ), "Play Again" ) )
		{
			// Clears these two scene contexts so that the reloaded scene starts without them.
			LoadingManager.i.RemoveContext( "PlaySpecialClip" );
			LoadingManager.i.RemoveContext( "ShowFirstTimeDialog" );
			LoadingManager.i.ReloadScene();
		}
		
		if ( GUI.Button(new Rect( 644, 613, 280, 101 ), "Continue" ) )
		{
			// In lesson mode Continue advances the lesson; otherwise it returns to the previous
			// scene.
			if ( LessonManager.InLessonMode() )
			{
				Debug.Log( "In lesson mode, continuing." );

				LessonManager.RunNextLessonScene();
			}
			else
			{
				Debug.Log( "not Lesson mode, popping." );

				LoadingManager.i.PopScene();
			}
		}
	}
}
