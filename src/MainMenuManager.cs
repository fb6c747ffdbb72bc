/*
 * Draws a fading, scaled side menu in immediate-mode GUI. scrollX is how far the panel sits pushed
 * off to the right, from scrollWidth when hidden down to 0 when fully shown. A pullout tab beside
 * the panel toggles it with eased animations queued through AddAnimation. A credits box and, when
 * enabled, a debug button column slide out from behind the panel on creditScrollX. Every button
 * goes through Button, and the menu buttons push scenes through LoadingManager, with scene names
 * chosen by BuildMode's build type.
 */
using UnityEngine;

public class MainMenuManager : SingletonScript<MainMenuManager>
{
	#region credits
	/// <summary>
	/// Credits box geometry in GUI units; creditY also anchors the debug button column, which is
	/// placed four rows above it.
	/// </summary>
	float creditsWidth = 495.0f;
	float creditsExtraWidth = 50.0f;
	float creditHeight = 285.0f;
	
	float creditY = 360.0f;
	#endregion
	
	public GUISkin skin;
	
	/// <summary>
	/// Offset of the panel from its shown position: equal to scrollWidth when hidden, 0 when fully
	/// shown; OnGUI draws no panel at scrollWidth or more.
	/// </summary>
	float scrollX = 0.0f;
	/// <summary>
	/// How far the credits box has slid out from behind the panel; at 0 the box is not drawn.
	/// </summary>
	float creditScrollX = 0.0f;
	
	public Texture2D menuBackground;
	
	#region sizing parameters
	/// <summary>
	/// Overwritten in Start with the width of menuBackground, so the inspector value only matters
	/// before Start runs.
	/// </summary>
	public float scrollWidth = 200.0f;
	public float scalePullout = 1.0f;
	
	public float flangeY = 40.0f;
	
	public float buttonHeight = 50.0f;
	
	public float spacingXL = 10.0f;
	public float spacingXR = 10.0f;
	public float spacingY = 10.0f;
	public float spacingXIcon = 10.0f;
	
	public float buttonStartY = 100.0f;
	#endregion
	
	#region fading
	/// <summary>
	/// Opacity for the whole menu; at exactly 0 OnGUI returns before drawing, so the menu neither
	/// shows nor takes clicks.
	/// </summary>
	public float alpha = 0.0f;
	#endregion
	
	public Texture2D temp;
	
	public void Start()
	{
		this.creditScrollX = 0.0f;
		
		// Needs menuBackground assigned. Setting scrollX to the same width starts the menu hidden.
		this.scrollWidth = this.menuBackground.width;
		this.scrollX = this.scrollWidth;
	}
	
	/// <summary>
	/// Runs the base handling first, then hides the panel and the credits on every level load.
	/// </summary>
	public override void OnLevelWasLoaded()
	{
		base.OnLevelWasLoaded();
		ForceMenuClosed();
	}
	
	public void ForceMenuClosed ()
	{
		// Only a fully shown panel, with scrollX at or below 0, is animated shut; Hermite eases
		// scrollX from 0 up to scrollWidth as a runs from 0 to 1. The credits close whatever the
		// panel state.
		if ( this.scrollX <= 0.0f )
		{
			AddAnimation( 0.4f, delegate( float a )
			{
				this.scrollX = Mathfx.Hermite( 0.0f, this.scrollWidth, a );
			} );
		}
		
		CloseCredits ();
	}
	
	public void FadeOut()
	{
		// Starts only from full opacity, and FadeIn only from zero, so a call during a running
		// fade or in the opposite state does nothing.
		if ( alpha >= 1.0f )
		{
			AddAnimation( 0.3f, delegate( float f )
			{
				alpha = 1.0f - f;
			} );
		}
	}
	
	public void FadeIn()
	{
		if ( alpha <= 0.0f )
		{
			AddAnimation( 0.3f, delegate( float f )
			{
				alpha = f;
			} );
		}
	}
	
	/// <summary>
	/// The Now variants set alpha at once without queuing an animation.
	/// </summary>
	public void FadeInNow()
	{
		alpha = 1.0f;
	}
	
	public void FadeOutNow()
	{
		alpha = 0.0f;
	}

	/// <summary>
	/// Callers pass style names as strings; these become GUIStyle through Unity's implicit string
	/// conversion, which looks the name up in the current GUI.skin. On the frame of a click it sets
	/// InputManager.swallowInput, plays the menu tick unless suppressAudio is true, and returns
	/// true.
	/// </summary>
	public bool Button( Rect r, string name, GUIStyle style = null, bool suppressAudio = false )
	{
		if ( style != null ? GUI.Button( r, name, style ) : GUI.Button( r, name ) )
		{
			InputManager.swallowInput = true;
			
			if( ! suppressAudio )
			{
				SoundEffectManager.i.PlayMenuTick ();
			}

			return true;
		} 
		return false;
	}
	
	/// <summary>
	/// Returns 1 while hidden and 0 when fully shown, because scrollX runs from scrollWidth down to
	/// 0 as the panel opens; halfway through a slide it is 0.5.
	/// </summary>
	public float MenuOpenAmount()
	{
		return scrollX / scrollWidth;
	}
	
	public void OnGUI()
	{
		if ( alpha == 0.0f )
		{
			return;
		}
		
		GUI.color = new Color (1.0f, 1.0f, 1.0f, alpha);
		
		// Set before any Button call so the string style names resolve against this skin.
		GUI.skin = skin;

		ScalableUI.ScaleGUIToCenter ();
		
		// Horizontal anchor the panel hangs from, in the space ScalableUI has set up: the scaled
		// offset plus the base width. A hidden panel starts at x and a fully shown one ends at x.
		float x = (ScalableUI.offset.x / ScalableUI.Scale ()) + ScalableUI.baseWidth;
		
		// Draw the pullout
		Texture2D tex = skin.GetStyle ("Pullout").normal.background;	
		// Tab width is the texture width times scalePullout, and the height works out to the
		// texture height times scalePullout squared; a 100 by 200 texture at 0.5 gives 50 by 50.
		float w = tex.width * scalePullout;
		float h = w / tex.width * tex.height * scalePullout;
		// The tab sits directly left of the panel's left edge and moves with it; its style is
		// Pullout while more than half of the panel is hidden, and PulloutReverse from halfway
		// shown on.
		if ( Button (new Rect(x - w - this.scrollWidth + this.scrollX, this.flangeY, w, h ), 
		             "",
		             scrollX > 0.5f * scrollWidth ? "Pullout" : "PulloutReverse",
		             false ) )
		{
			// Any position short of fully shown, mid-slide included, starts the opening slide from
			// scrollWidth to 0; only a fully shown panel goes through ForceMenuClosed.
			if ( scrollX > 0.0f  )
			{
				if ( SoundEffectManager.i.menuIn )
				{
					AudioSourcex.PlayClip( SoundEffectManager.i.menuIn );
				}
				
				AddAnimation( 0.4f, delegate( float f )
				{
					this.scrollX = Mathfx.Hermite( this.scrollWidth, 0.0f, f );
				} );
			}
			else
			{
				if ( SoundEffectManager.i.menuOut )
				{
					AudioSourcex.PlayClip( SoundEffectManager.i.menuOut );
				}
				
				ForceMenuClosed ();
			}
			
			// Read after the slide was queued; if scrollX is still above zero here and a
			// LessonAudioPlayer exists, lesson audio is paused.
			if( this.scrollX > 0.0f && LessonAudioPlayer.i != null)
			{
				Debug.Log("Pushed GUI MainMenu Button");
				LessonAudioPlayer.i.Pause();
			}
		}
		
		// Nothing else is drawn while the panel is fully hidden.
		if ( this.scrollX >= this.scrollWidth )
		{
			return;
		}
		
		// slidy things open
		GUIStyle st = new GUIStyle(skin.box);
		st.normal.background = menuBackground;
		
		// Left edge of the panel: x when hidden, x - scrollWidth when fully shown.
		float panelX = this.scrollX + x - this.scrollWidth;
		
		if( this.creditScrollX > 0.0f )
		{
			// Fully out, creditScrollX is creditsWidth + scrollWidth - spacingXL; with scrollWidth
			// 200, spacingXL 10 and the 495 width that is 685, so the box starts at panelX - 485
			// and its right edge lands 10 units inside the panel, with the 50-unit back reaching
			// further under it.
			Rect creditRect = new Rect(
			    panelX + this.scrollWidth - this.creditScrollX,
			    this.creditY,
				this.creditsWidth,
				this.creditHeight
				);
			
			Rect creditBack = creditRect;
			creditBack.width += this.creditsExtraWidth;
			
			// Credits and debug buttons are drawn before the panel box, so the panel is painted
			// over any part of them lying behind it.
			GUI.Box(creditBack, "");
			
			// Text area is inset 30 on each side; with the defaults it is 435 by 225.
			float insetCredit = 30.0f;
			
			Rect creditFlange = new Rect(
				creditRect.x + insetCredit,
				creditRect.y + insetCredit,
				this.creditsWidth - 2.0f * insetCredit, 
				this.creditHeight - 2.0f * insetCredit
				);
			
			// The three labels share one rect and differ only in style, so the skin's alignment
			// places each; the leading newline in the two lists keeps them below the first line.
			GUI.Label(creditFlange, "SelveVik LLC", "Font25");
			
			GUI.Label(creditFlange, "\nAlex Sample\nJordan Placeholder\nNorthwind Software\nBright Studio LLC\nDemo Productions", "Font25LeftTop");
			
			GUI.Label (creditFlange, "\nSam Example\nChris Tester\nRobin Demo\nTaylor Sample", "Font25RightTop");
		}
		
		if( NativeCodeManager.i.showCheatModeButton )
		{
			// The debug column follows the credits slide: with credits closed it starts 40 units
			// left of the panel's right edge, and each unit of creditScrollX moves it one unit
			// left.
			float cheatButtonX = panelX + this.scrollWidth - this.creditScrollX - 40.0f;
			float chatButtonWidth = 415.0f;
			float cheatButtonHeight = 60.0f;
			float cheatButtonSpacing = 65.0f;
			// Rows start four spacings above creditY: with the defaults 360 - 4 * 65 = 100, then
			// 165 and 230.
			float cheatButtonY = this.creditY - 4.0f*cheatButtonSpacing;
			
			if( this.Button(new Rect(cheatButtonX, cheatButtonY, chatButtonWidth, cheatButtonHeight),
			            "Debug Reset") )
			{
				// Clears saved data, then loads the title scene BuildMode names.
				NativeCodeManager.i.ResetData();
				Application.LoadLevel( BuildMode.i.TitleScene() );
			}
			
			if(this.Button(new Rect(cheatButtonX, cheatButtonY+cheatButtonSpacing, chatButtonWidth, cheatButtonHeight),
			            NativeCodeManager.DEBUG_MODE ? "TURN MSG OFF" : "TURN MSG ON") )
			{
				NativeCodeManager.DEBUG_MODE = ! NativeCodeManager.DEBUG_MODE;
			}
			
			if(this.Button(new Rect(cheatButtonX, cheatButtonY+2.0f*cheatButtonSpacing, chatButtonWidth, cheatButtonHeight),
			               NativeCodeManager.CHEAT_MODE ? "TURN CHEAT OFF" : "TURN CHEAT ON") )
			{
				NativeCodeManager.CHEAT_MODE = ! NativeCodeManager.CHEAT_MODE;
				
				// Songs are reset and the scene reloaded right after the flag flips, so both run
				// with the new value.
				SongList.i.ResetSongs();
				
				LoadingManager.i.ReloadScene();
			}
		}
		
		//draw the scroll bar
		GUI.Box(new Rect(panelX, 0, this.scrollWidth, this.menuBackground.height),"",st);
		
		//how wide to draw the buttons?
		float w2 = scrollWidth - this.spacingXL - this.spacingXR;

		// These status lines sit 300 units left of the panel and split the icon row's height into
		// two half-height lines.
		if (NativeCodeManager.DEBUG_MODE)
		{
			// Display if the "free app" is displayed or the Lesson 1 and 2 contents have been purchased
			GUI.Label (
				new Rect(panelX + this.spacingXL -  300.0f,
			         this.buttonStartY - this.spacingY - this.buttonHeight,
			         w2,
			         this.buttonHeight / 2f),
				(NativeCodeManager.i.freeVersion) ? "Free app version" : "Paid app version",
				"Font25LeftTop");
			GUI.Label (
				new Rect(panelX + this.spacingXL -  300.0f,
			         this.buttonStartY - this.spacingY - (this.buttonHeight / 2f),
			         w2,
			         this.buttonHeight / 2f),
				(NativeCodeManager.i.purchaseLessonContent) ? "Own Lesson Content" : "No Extra Lesson Content",
				"Font25LeftTop");
		}
		
		// Icon row sits one button and one spacing above the first full-width button; with the
		// defaults 100 - 10 - 50 = 40.
		float y = this.buttonStartY - this.spacingY - this.buttonHeight;
		
		// Icons start one and a half left margins inside the panel; icon slot n sits at xCommon +
		// n * (buttonHeight + spacingXIcon), and Help is widened 10 units to the left of slot 0.
		float xCommon = panelX + this.spacingXL + this.spacingXL / 2f;

		// help and game center links
		if ( this.Button ( new Rect(xCommon - 10.0f,
		                            y,
		                            this.buttonHeight + 10.0f,
		                            this.buttonHeight),
		                  "Help" ))
		{
			FlurryAnalytics.logEvent("LessonMenuHelpButton");
			LoadingManager.i.PushFAQScene();
		}

		// kind of a hardwired check
		if (!BuildMode.i.useSubduedColors) {
			// With subdued colors the slot-1 icon is skipped and its slot left empty; the next
			// icon keeps slot 2.
			if ( this.Button ( new Rect(xCommon + this.buttonHeight + this.spacingXIcon,
				                            y,
				                            this.buttonHeight,
				                            this.buttonHeight),
				                  "",
				                  "GameCenterIcon"))
			{
				FlurryAnalytics.logEvent("GameCenterLeaderboardMainMenu");
				GameCenterManager.i.ShowLeaderboardUI();
			}
		}

		if ( this.Button ( new Rect(xCommon + this.buttonHeight + this.spacingXIcon + this.buttonHeight + this.spacingXIcon,
		                            y,
		                            this.buttonHeight,
		                            this.buttonHeight),
		                  "",
		                  "APMLogo"))
		{
			FlurryAnalytics.logEvent("MoreApps");
			Application.OpenURL("http://appstore.example/samplestudio");
		}

		// Full-width buttons start at buttonStartY and step down by buttonHeight + spacingY: with
		// the defaults 100, 160, 220 and on to Credits at 460, then the icon row at 520.
		y = this.buttonStartY;

		string statButton = "Stats";
		
		if(this.Button( new Rect (panelX + this.spacingXL, y, w2, this.buttonHeight), statButton))
		{
			LoadingManager.i.PushScene("StatsScene");
		}
		y += this.buttonHeight + this.spacingY;

		if ( this.Button ( new Rect (panelX + this.spacingXL, y, w2, this.buttonHeight), "Showcase") )
		{
			LoadingManager.i.PushScene( BuildMode.i.ShowcaseScene() );
		}
		y += this.buttonHeight + this.spacingY;
		
		if ( this.Button ( new Rect (panelX + this.spacingXL, y, w2, this.buttonHeight), "Dressing Room" ) )
		{
			LoadingManager.i.PushScene( BuildMode.i.DressingRoomScene() );
		}
		y += this.buttonHeight + this.spacingY;
		
		// Lessons, Games and the Songs button's label and scene follow the build mode:
		// GuitarLesson gets the guitar scenes, any other mode the non-guitar ones.
		if ( this.Button ( new Rect (panelX + this.spacingXL, y, w2, this.buttonHeight), "Lessons" ) )
		{
			if (BuildMode.i.buildMode == BuildMode.BuildTypeMode.GuitarLesson) {
				LoadingManager.i.PushScene( "SegmentScroller" );
			} else {
				LoadingManager.i.PushScene( "LessonScroller" );
			}
		}
		y += this.buttonHeight + this.spacingY;
		
		string songButton = (BuildMode.i.buildMode == BuildMode.BuildTypeMode.GuitarLesson) ? "Exercises" : "Songs";
		if ( this.Button ( new Rect (panelX + this.spacingXL, y, w2, this.buttonHeight), songButton ) )
		{
			LoadingManager.i.PushScene("SongScroller");
		}
		y += this.buttonHeight + this.spacingY;
		
		if ( this.Button ( new Rect (panelX + this.spacingXL, y, w2, this.buttonHeight), "Games" ) )
		{			
			LoadingManager.i.PushScene( BuildMode.i.buildMode == BuildMode.BuildTypeMode.GuitarLesson ? "GameScrollerGuitar" : "GameScrollerRecorder" );
		}
		y += this.buttonHeight + this.spacingY;

		
		// suppressAudio is true because this button plays its own open or close clip below.
		if ( this.Button ( new Rect (panelX + this.spacingXL, y, w2, this.buttonHeight), "Credits", null, true ) )
		{
			if ( this.creditScrollX > 0.0f )
			{
				if ( SoundEffectManager.i.menuOut )
				{
					AudioSourcex.PlayClip( SoundEffectManager.i.menuOut );
				}
				CloseCredits();
			}
			else
			{
				if ( SoundEffectManager.i.menuIn )
				{
					AudioSourcex.PlayClip( SoundEffectManager.i.menuIn );
				}
				
				// Slides the credits linearly out to creditsWidth + scrollWidth - spacingXL as f
				// runs to 1.
				AddAnimation( 0.25f, delegate( float f )
				{
					creditScrollX = f * (creditsWidth + this.scrollWidth - this.spacingXL);
				} );
			}
		}
		y += this.buttonHeight + this.spacingY;
			
		// The last row reuses icon slots 0 and 1.
		if ( this.Button ( new Rect ( xCommon, y, this.buttonHeight, this.buttonHeight), "", "FacebookIcon" ))
		{
			Application.OpenURL("http://facebook.example/SampleStudio");
		}
		if ( this.Button ( new Rect ( xCommon + this.buttonHeight + this.spacingXIcon,
		                            y,
		                            this.buttonHeight,
		                            this.buttonHeight),
		                  "",
		                  "TwitterIcon"))
		{
			Application.OpenURL("http://twitter.example/SampleStudio");
		}
		
		// Slot 2 of the last row: the tuner for GuitarLesson, a Buy button only for RecorderLesson
		// without purchased lesson content, and nothing in any other case.
		if (BuildMode.i.buildMode == BuildMode.BuildTypeMode.GuitarLesson) {
			if ( this.Button ( new Rect ( xCommon + this.buttonHeight + this.spacingXIcon + this.buttonHeight + this.spacingXIcon,
		                            y,
		                             this.buttonHeight,
		                             this.buttonHeight),
		                  "",
		                  "TunerIcon"))
			{
				LoadingManager.i.PushScene(BuildMode.i.TuningGameScene());
			} 
		} else {
			// free version of this app
			if (!NativeCodeManager.i.purchaseLessonContent && BuildMode.i.buildMode == BuildMode.BuildTypeMode.RecorderLesson) {
				if (this.Button( new Rect( xCommon + this.buttonHeight + this.spacingXIcon + this.buttonHeight + this.spacingXIcon,
		            y,
		            this.buttonHeight, 
		            this.buttonHeight),
		            "Buy"))
				{
					LoadingManager.i.PushScene("StoreLessons");
				}
			}
		}
	}
	
	public void CloseCredits()
	{
		// Does nothing when closed; otherwise slides from the fully open width down to 0, starting
		// at full width even if an opening slide was still running.
		if ( this.creditScrollX > 0.0f )
		{
			AddAnimation( 0.25f, delegate( float f )
			{
				creditScrollX = (1.0f - f) * (creditsWidth + this.scrollWidth - this.spacingXL);
			} );
		}
	}
}
