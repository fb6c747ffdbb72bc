/*
 * At Start it decides whether the player passed lesson 1 or another lesson by counting that
 * lesson's required PlayerPrefs scores of at least 1. A pass, or cheat mode, unlocks songs, sets a
 * certificate flag and, for lesson 1, sets the lesson index to lesson 2. An analytics event
 * records the result either way. OnGUI draws the winner or loser background and, in debug mode, a
 * checklist of keys. It also draws one button whose target depends on the result and on
 * lessonNumber.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConclusionUI : SingletonScript<ConclusionUI>
{
	public GUISkin skin;
	public bool winner;
	public int lessonNumber = 1;

	public Texture2D winnerBG;
	public Texture2D loserBG;

	/// <summary>
	/// Start adds to this value without resetting it first.
	/// </summary>
	public int completion = 0;

	public bool forceWinInEditor = false;
	
	
	/// <summary>
	/// Used when lessonNumber is 1; any other lessonNumber uses L02RequiredGames.
	/// </summary>
	string[] L00RequiredGames = { 
		"PuzzleGameScore", 
		"MeterGameScore",
		"CupGameScore",
		"PinwheelGameScore",
		
		"EchoGame-REC_L00_G01", 
		"EchoGame-REC_L00_G02", 
		
		"EchoGame-REC_L00_A01", 
		"EchoGame-REC_L00_A02", 
		
		"EchoGame-REC_L00_B01", 
		"EchoGame-REC_L00_B02" 
	};
	
	string[] L02RequiredGames = { 
		"EchoGame-REC_L02_02b_BAG", 
		"EchoGame-REC_L02_04_C", 
		"EchoGame-REC_L02_06_CBAG",
		"EchoGame-REC_L02_08_C4", 
		"EchoGame-REC_L02_10_CBAGC", 
		"EchoGame-REC_L02_13_D", 
		"EchoGame-REC_L02_18_E", 
		"EchoGame-REC_L02_15_CDBAGC",
		"EchoGame-REC_L02_20_CDEGABC",
		"EchoGame-REC_L02_23_F",
		"EchoGame-REC_L02_25_Cscale",
		"EchoGame-OdeToJoy" 
	};


	public bool Completed(string key)
	{
		// A missing key reads as 0 and so counts as not completed; 0.95 fails, while 1.0 or more
		// passes.
		return PlayerPrefs.GetFloat( key, 0 ) >= 1.0f;
	}

	public void Start()
	{
		string[] keysToTest = ( lessonNumber == 1 ) ? L00RequiredGames : L02RequiredGames;
		foreach( string s in keysToTest )
		{
			if( Completed( s ) )
				++completion;
		}

		Debug.Log( "completion: " + completion );

		// Every key must pass; the L02 list needs all 12.
		if ( NativeCodeManager.CHEAT_MODE || completion >= keysToTest.Length )
		{
			Debug.Log( "Win activated" );

			winner = true;

			if( lessonNumber == 2 ) 
			{
				SongList.MarkUnlocked( "OdeToJoy" );
				SongList.MarkUnlocked( "TwinkleTwinkleLittleStar" );
				SongList.MarkUnlocked( "On_Top_of_Old_Smokey" );
				SongList.MarkUnlocked( "Old_MacDonald" );
			}
			else if( lessonNumber == 1 ) 
			{
				SongList.MarkUnlocked( "MaryHadALittleLamb" );
				SongList.MarkUnlocked( "HotCrossBuns" );
				LessonManager.SetLessonIndex( LoadingManager.i.LookupIndex( "LessonL02_001" ) );
			}


			// DressupUI's Done button goes to the showcase only when both EarnedCert and
			// EarnedCert2 are 1.
			if(lessonNumber==2){
			PlayerPrefs.SetInt( "EarnedCert2", 1 );}
			else{PlayerPrefs.SetInt( "EarnedCert", 1 );}
		}

		Dictionary<string, string> localytics = new Dictionary<string, string>();
		string localyticsEventName = "ConcludedLesson";

		localytics[ "lessonNumber" ] = "" + lessonNumber;
		// winner is false here unless the test above set it or it was set in the inspector.
		localytics[ "completed" ] = "" + (winner ? "Winner" : "Loser");
		FlurryAnalytics.logEventWithParameters( localyticsEventName, localytics, false );
	}

	void MakeDebug( float x, float y, string key )
	{
		// The debug colouring uses the same test as the real result.
		bool complete = Completed( key );
		GUI.Label(new Rect(x, y, Screen.width, 200), key, ( complete ) ? "Font35LeftBlack" : "Font35Left" );
	}

	public void OnGUI()
	{
		GUI.skin = skin;
		
		if( NativeCodeManager.DEBUG_MODE )
			GUI.color = new Color(1,1,1,0.2f);

		GUI.DrawTexture( new Rect( 0, 0, Screen.width, Screen.height), winner?winnerBG:loserBG );

		GUI.color = Color.white;
		
		ScalableUI.ScaleGUIToCenter();

		// Captured before the debug override below, so "Legitimate Win" reports the result from
		// Start.
		bool originalWinStatus = winner;

		if( NativeCodeManager.DEBUG_MODE )
		{
			// This sets the field itself, so the forced win also holds on later frames.
			if ( forceWinInEditor && Application.isEditor )
				winner = true;

			float lineSize = 30;
			float orgx = 10;

			float currX = orgx;
			float currY = 10;

			string[] keysToTest = ( lessonNumber == 1 ) ? L00RequiredGames : L02RequiredGames;
			foreach( string s in keysToTest )
			{
				currY += lineSize;
				// When the next line would pass 95% of the base height, the list wraps to a new
				// column half the base width to the right.
				if( currY + lineSize > ScalableUI.baseHeight * 0.95f )
				{
					currY = 0;
					currX += ScalableUI.baseWidth / 2;
				}
				MakeDebug( currX, currY, s );
			}

			currY += lineSize;
			GUI.Label( new Rect( currX, currY, Screen.width, 200 ), "completion count: " + completion + " of " + keysToTest.Length, "Font35LeftBlack" );
			
			currY += lineSize;
			GUI.Label( new Rect( currX, currY, Screen.width, 200 ), "Forced win in debug mode: " + forceWinInEditor, ( forceWinInEditor ) ? "Font35LeftBlack" : "Font35Left" );

			currY += lineSize;
			GUI.Label( new Rect( currX, currY, Screen.width, 200 ), "Legitimate Win: " + originalWinStatus, ( originalWinStatus ) ? "Font35LeftBlack" : "Font35Left" );
		}

		if ( winner )
		{
			float buttonHeight = 101;
			float width = 280;
			if ( GUI.Button( new Rect( ( ScalableUI.baseWidth - width ) / 2, ScalableUI.baseHeight - buttonHeight * 1.2f, width, buttonHeight ), "Continue" ) )
			{
				// The dressing room and then the showcase are placed beneath whatever scene
				// replaces this one.
				LoadingManager.i.ClearSceneStack();

				LoadingManager.i.PushSceneWithoutPlayingIt( BuildMode.i.DressingRoomScene() );
				LoadingManager.i.PushSceneWithoutPlayingIt( BuildMode.i.ShowcaseScene() );

				if (lessonNumber==1)
				{
					SingletonDialog<MsgBox>.i.Setup( "Great job! Where to next?",
						"Showcase", ()=>{ LoadingManager.i.ReplaceScene( BuildMode.i.ShowcaseScene(), true ); },
						"Lesson 2", ()=>{ LoadingManager.i.ReplaceScene( "LessonL02_001", true ); });

					SingletonDialog<MsgBox>.i.Activate();
				}
				else if (lessonNumber== 2)
				{
					LoadingManager.i.ReplaceScene( "LessonL00_NW_With_Tablet", true );
				}
				else
				{
					// Lesson numbers other than 1 and 2 return to the previous scene.
					LoadingManager.i.PopScene();
				}
			}
		}
		else
		{
			float buttonHeight = 101;
			float width = 280;
			if ( GUI.Button( new Rect( ( ScalableUI.baseWidth - width ) / 2, ScalableUI.baseHeight - buttonHeight * 1.5f, width, buttonHeight ), "View Your Showcase" ) )
			{
				LoadingManager.i.FindAndRunScene( BuildMode.i.ShowcaseScene() + "?ShowDialog", true );
			}
		}

	}
}
