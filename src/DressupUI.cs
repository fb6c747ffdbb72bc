/*
 * Runs the dressing room. It waits for CharacterGenerator, then builds the generator from the
 * current user's saved config, or from the default for their gender. Update regenerates the
 * character model whenever usingLatestConfig is cleared and the generator's config is ready. OnGUI
 * draws one row per category: an icon button toggles the CharacterOptionUI grid (or the gender,
 * for the head), and colour swatches open ColorPalleteUI. The callbacks of those windows change
 * the generator and clear usingLatestConfig. The static showCategoryElements names the category
 * whose grid is open. Revert reloads the scene without saving; Done saves and moves on.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

internal class DressupUI : ScalableUI
{
	public GUISkin skin;

	private GameObject character;
	/// <summary>
	/// False while the model lags the generator; this also disables the GUI and blocks Save.
	/// </summary>
	private bool usingLatestConfig;
	/// <summary>
	/// A one-shot animation name, used and cleared by the next regeneration of the existing
	/// character.
	/// </summary>
	private string nonLoopingAnimationToPlay;

	public Texture2D iconHair;
	public Texture2D iconHead;
	public Texture2D iconShirt;
	public Texture2D iconPants;
	public Texture2D iconShoes;
	public Texture2D iconAccessories;

	public float leftX = 50.0f;
	public float palleteIconsOffset = 60.0f;
	public float palleteOffset = 60.0f;
	public float categoryOffset = 30.0f;
	public float perColorSpacing = 5.0f;
	public float startY = 50.0f;
	public float spacingHeight = 20;

	public Texture2D[] optionsHair;
	public Texture2D[] optionsShirt;
	public Texture2D[] optionsPants;
	public Texture2D[] optionsShoes;
	public Texture2D[] optionsAccessories;

	public float guiAlpha = 0.0f;


	const float fadeLength = 0.6f;

	const int typeWidth = 80;
	const int buttonWidth = 20;

	/// <summary>
	/// Static so that CharacterOptionUI can clear it on close; null means no option grid is open.
	/// </summary>
	public static string showCategoryElements = null;

	public static bool ADVANCE_COLORS_WHILE_CHANGING_OTHER_THING = false;

	const string prefName = "GeneratedCharacter";

	/// <summary>
	/// Set just before Revert reloads the scene, so SaveContext skips saving.
	/// </summary>
	bool reverting = false;

	bool newCharacterRequested = true;
	public bool firstCharacter = true;

	public const bool inEditorResetShaders = true;

	public float categoryHeight = 50;

	public static CharacterGenerator generator = null;

	IEnumerator Start()
	{
		// Yields one frame at a time until the generator can be used.
		while ( !CharacterGenerator.ReadyToUse )
			yield return 0;

		// Check if we're coming from a saved state.
		if ( PlayerPrefs.HasKey( SingletonScript<NativeCodeManager>.i.currentUser + prefName ) )
		{
			try
			{
				// The key is the current user plus "GeneratedCharacter", so each user keeps their
				// own save. A parse failure falls through to the gender default.
				generator = CharacterGenerator.CreateWithConfig( PlayerPrefs.GetString( SingletonScript<NativeCodeManager>.i.currentUser + prefName ) );
				Debug.Log( "Successful avatar load" );
				yield break;
			}
			catch ( Exception e )
			{
				Debug.Log( "Exception loading save: " + e );
			}
		}

		LoadDefaultForGender();
	}

	public void LoadDefaultForGender()
	{
		// Replaces the generator and clears usingLatestConfig. It leaves newCharacterRequested
		// unchanged, so after the first model, Update applies the new config to the existing
		// character.
		generator = CharacterGenerator.CreateWithConfig( SingletonScript<NativeCodeManager>.i.GetDefaultCharacterString() );

		usingLatestConfig = false;
	}

	void Update()
	{
		if ( generator == null )
			return;

		// If we're done with configuration, no need to regenerate.
		if ( usingLatestConfig )
			return;

		// If we haven't finished loading assets, wait.
		if ( !generator.ConfigReady )
			return;

		// We're ready to generate the character.
		MainMenuManager.i.FadeIn();

		// Set before generating, so each change is applied only once.
		usingLatestConfig = true;

		if ( newCharacterRequested )
		{
			newCharacterRequested = false;

			Destroy( character );
			character = generator.Generate();
			character.GetComponent<Animation>().Play( "idle" );
			character.GetComponent<Animation>()[ "idle" ].wrapMode = WrapMode.Loop;
			if ( firstCharacter )
			{
				firstCharacter = false;
				// Without a walk clip this returns early, which also skips updateWhenOffscreen and
				// the PlayerLayer assignment.
				if ( character.GetComponent<Animation>()[ "walk" ] == null )
					return;
				// Walk plays once on layer 1 over the looping idle, and OnGUI keeps the GUI faded
				// out while it plays.
				character.GetComponent<Animation>()[ "walk" ].layer = 1;
				character.GetComponent<Animation>()[ "walk" ].wrapMode = WrapMode.Once;
				character.GetComponent<Animation>().CrossFade( "walk", fadeLength );
				character.GetComponent<Animation>()[ "walk" ].weight = 1;
				character.GetComponent<SkinnedMeshRenderer>().updateWhenOffscreen = true;
				character.layer = LayerMask.NameToLayer( "PlayerLayer" );
			}
		}
		else
		{
			// For changes to the character after they're already on screen, use
			// Generate( GameObject ) to apply changes to the same character transform.
			character = generator.Generate( character );
			if ( nonLoopingAnimationToPlay != null )
			{
				// Layer 1 makes the one-shot clip play over the idle loop.
				character.GetComponent<Animation>()[ nonLoopingAnimationToPlay ].layer = 1;
				character.GetComponent<Animation>().CrossFade( nonLoopingAnimationToPlay, fadeLength );
				nonLoopingAnimationToPlay = null;
			}
		}
	}

	protected void SaveContext()
	{
		if ( reverting == false )
		{
			Save();
		}
	}

	void OnGUI()
	{
		GUI.skin = skin;

		// Nothing is drawn until a generator exists, or while the dressing room title is showing.
		if ( generator == null || LoadingManager.i.showDressingRoomTitle )
			return;

		// Animation's running, don't show GUI.
		if ( character != null && !character.GetComponent<Animation>().IsPlaying( "walk" ) )
			guiAlpha = Mathf.Clamp01( guiAlpha + Time.deltaTime * 2 );
		else
			guiAlpha = Mathf.Clamp01( guiAlpha - Time.deltaTime * 2 );

		GUI.enabled = usingLatestConfig;
		GUI.color = new Color( 1, 1, 1, guiAlpha );

		ScalableUI.ScaleGUIUncentered();

		float y = startY;
		// With the defaults each row is 50 + 20 = 70 below the last, giving rows at 50, 120, 190
		// and so on.
		float increment = categoryHeight + spacingHeight;
		// The face row has no options; its button toggles gender instead.
		AddCategory( y, "face", "Head", null, iconHead, null );		y += increment;
		AddCategory( y, "hairstyle", "Hair", null, iconHair, optionsHair );		y += increment;
		AddCategory( y, "shirt", "Body", "shirt", iconShirt, optionsShirt );		y += increment;
		AddCategory( y, "pants", "Legs", "pants", iconPants, optionsPants );		y += increment;
		AddCategory( y, "shoes", "Feet", "shoes", iconShoes, optionsShoes );		y += increment;
		AddCategory( y, "glasses", "Accessories", "shirt", iconAccessories, optionsAccessories );		y += increment;
		
		ScalableUI.ScaleGUIToCenter();
		
		
		int btnwidth = 256;
		int btnHeight = typeWidth;
		
		// Centres the two 256-wide buttons and their 10 gap: (baseWidth - 522) / 2.
		float leftEdge = (ScalableUI.baseWidth - btnwidth - btnwidth - 10) / 2;
		float topEdge = ScalableUI.baseHeight - btnHeight - 10;
		
		if (GUI.Button( new Rect( leftEdge, topEdge , btnwidth, btnHeight), "Revert" ))
		{
			reverting = true;
			// The reload reads the saved config again in Start, so changes since the last Save are
			// lost.
			LoadingManager.i.ReplaceScene( Application.loadedLevelName, true );
		}

		if ( GUI.Button( new Rect( leftEdge + btnwidth + 10, topEdge , btnwidth, btnHeight), "Done" ) )
		{
			Save();
			// With both certificates earned, Done goes to the showcase; otherwise it runs the next
			// lesson.
			if(PlayerPrefs.GetInt("EarnedCert")==1 && PlayerPrefs.GetInt("EarnedCert2")==1){
			LoadingManager.i.PushScene( BuildMode.i.ShowcaseScene() );
			}else{
				LessonManager.RunNextLessonScene();	
			}	
		}
		
		GUI.color = new Color( 1, 1, 1, 1 );
		GUI.enabled = true;
	}

	public void Save()
	{
		// Only a config that has already been applied to the model is stored.
		if ( !usingLatestConfig )
		{
			Debug.Log( "Not saving because the async load hasn't yet completed." );
			return;
		}

		PlayerPrefs.SetString( SingletonScript<NativeCodeManager>.i.currentUser + prefName, generator.GetConfig() );
	}


	void AddCategory( float y, string category, string displayName, string anim, Texture icon, Texture2D[] options )
	{
		GUI.color = new Color( 1, 1, 1, guiAlpha );

		if ( GUI.Button( new Rect( leftX, y, categoryHeight, categoryHeight ), icon, "SquareButton" ) )
		{
			// Toggling gender loads that gender's default, dropping the current choices.
			if( category == "face" )
			{
				// toggle the gender
				SingletonScript<NativeCodeManager>.i.isMale = !SingletonScript<NativeCodeManager>.i.isMale;
				LoadDefaultForGender();
			}
			else if ( showCategoryElements != null )
			{
				CharacterOptionUI.inst.Deactivate();
				showCategoryElements = null;
			}
			else
			{
				showCategoryElements = category;
				if ( options != null )
					DrawCategoryFoldouts( category, y, options, anim );
			}
		}

		// Colour swatches are hidden only for the category whose grid is open.
		if ( showCategoryElements != category )
		{
			DrawColorFoldouts( category, y );
		}

		GUI.color = new Color( 1, 1, 1, guiAlpha );
	} 

	void DrawCategoryFoldouts( string category, float y, Texture2D[] options, string anim )
	{
		Vector3 topLeft = new Vector3( 
            leftX + categoryOffset, 
			y
			);

        Debug.Log("Draw category foldout for: " + category);
		for ( int i = 0; i < options.Length; ++i )
		{
			CharacterOptionUI.inst.options = options;
			CharacterOptionUI.inst.topLeft = topLeft;
			CharacterOptionUI.inst.scaleFromPoint = topLeft;
			// The callback captures category and anim for use when an option is picked.
			CharacterOptionUI.inst.callback = delegate(CharacterElement newElement)
			{
			    Debug.Log("Option change: " + newElement.name + ".");
			    if (category=="glasses")
			    {
			        Debug.Log("Category of glasses, special logic");
			        // Picking the glasses already worn passes null, which removes them.
			        if (CharacterGenerator.currentConfiguration.ContainsKey(category) && newElement == CharacterGenerator.currentConfiguration[category])
			        {
			            Debug.Log("Picked the current option, nullifying!");
			            newElement = null;
			        }
			    }

				Dictionary<string, string> localytics = new Dictionary<string, string>();
				string localyticsEventName = "ClothingChange";

				localytics[ "category" ] = "" + category;
				localytics[ "element" ] = "" + (newElement != null ? newElement.name : "null" );
				FlurryAnalytics.logEventWithParameters( localyticsEventName, localytics, false );

			    generator.SetElement(category, newElement);
			    // The category's animation is queued only when it is not already playing.
			    if (!character.GetComponent<Animation>().IsPlaying(anim))
			    {
			        nonLoopingAnimationToPlay = anim;
			    }
			    // Clearing this makes Update regenerate the character on a frame after the config
			    // is ready.
			    usingLatestConfig = false;
			    generator.SyncMatchedColors();

			    showCategoryElements = null;
			};
			CharacterOptionUI.inst.CalcSizes();
			CharacterOptionUI.inst.Activate();
			// Opening the option grid closes the colour palette, so only one pop-up shows at a
			// time.
			ColorPalleteUI.inst.Deactivate();
		}
	}

	void DrawColorFoldouts( string category, float y )
	{
		// A category with nothing selected draws no swatches.
		if ( !CharacterGenerator.currentConfiguration.ContainsKey( category ) )
			return;

		CharacterElement element = CharacterGenerator.currentConfiguration[ category ];

		int colorChannelCount = generator.GetColorCount( category, element );

		Vector3 topLeft = new Vector3( 
            leftX + categoryHeight + palleteIconsOffset, 
		    y
			);

		for ( int i = 0; i < colorChannelCount; ++i )
		{
			// Channels normally start at property index 1. The face uses index 0 with the skin
			// palette, and the hair's first channel uses the hair palette. For example, a shirt
			// with 2 channels reads elementColors["shirt"][1] and [2].
			int colorIndex = i + 1;

			Colorx.PalleteMode palleteType = Colorx.PalleteMode.normal;
			if ( category == "face" )
			{
				palleteType = Colorx.PalleteMode.skin;
				colorIndex = 0;
			}
			else if ( category == "hairstyle" && colorIndex == 1 )
			{
				palleteType = Colorx.PalleteMode.hair;
			}

			string colorShaderPropertyName = generator.elementColors[ category ][ colorIndex ];

			// The swatch is tinted with the element's current colour.
			GUI.color = element.GetColorFor( colorShaderPropertyName );

			ColorPalleteUI pallete = ColorPalleteUI.inst;
			float hi = pallete.sizeY;
			// Swatches stack downwards every sizeY + perColorSpacing; with the defaults that is 50
			// + 5 = 55.
			if ( GUI.Button( new Rect( topLeft.x, y + i * ( hi + perColorSpacing ), pallete.sizeX, hi ), string.Empty, pallete.style ) )
			{
				List<Color> x = Colorx.GetColors( palleteType );
				Debug.Log( x.ToString() + " " + colorIndex );

				ColorPalleteUI.inst.mode = palleteType;
				Vector3 newPos = new Vector3( 
                    leftX + palleteOffset, 
					y + i * ( hi + perColorSpacing )
					);

				// Clicking the swatch whose palette is already open at the same spot closes it.
				if ( newPos == ColorPalleteUI.inst.topLeft && ColorPalleteUI.inst.isActive() )
				{
					ColorPalleteUI.inst.Deactivate();
					return;
				}

				ColorPalleteUI.inst.topLeft = newPos;
				ColorPalleteUI.inst.scaleFromPoint = newPos;
				ColorPalleteUI.inst.callback = delegate(Color color)
				{
					Debug.Log( "Changed color of " + category + " " + colorShaderPropertyName + " to : " + color.ToString() );


					// The colour is stored only when the element has a material; colours are
					// synced either way.
					if ( !element.hasMaterial() )
					{
						Debug.Log( "No material for: " + element.bundleName );
					}
					else
					{
						element.SetColorFor( colorShaderPropertyName, color );
					}
					generator.SyncMatchedColors();
				};
				ColorPalleteUI.inst.CalcSizes();
				ColorPalleteUI.inst.Activate();
				CharacterOptionUI.inst.Deactivate();
			}

			if ( pallete.swatchOverlay )
			{
				GUI.color = new Color( 1, 1, 1, guiAlpha );
				// The overlay is sized from the swatch texture, not from sizeX and sizeY.
				GUI.DrawTexture( new Rect( topLeft.x, y + i * ( hi + perColorSpacing ), pallete.swatch.width, pallete.swatch.height ), pallete.swatchOverlay );
			}
		}
	}

	void ChangeCharacter( bool next )
	{
		generator.ChangeCharacter( next );
		usingLatestConfig = false;
		// Makes Update destroy the model and build a new one rather than updating it in place.
		newCharacterRequested = true;
	}

	public bool ChangeColor( string category, bool next, int colorIndex )
	{
		bool looped = false;

		CharacterElement element = CharacterGenerator.currentConfiguration[ category ];

		if ( !element.hasMaterial() )
		{
			Debug.Log( "No material for: " + element.bundleName );
			// Returns true, the same value as a wrap, when the element has no material.
			return true;
		}

		string[] colorPropertyIds = generator.elementColors[ category ];

		// colorIndex is used directly as the property index, except for the face (0) and the
		// hair's channel 1.
		int modelColorIndex = colorIndex;
		Colorx.PalleteMode p = Colorx.PalleteMode.normal;
		if ( category == "face" )
		{
			p = Colorx.PalleteMode.skin;
			modelColorIndex = 0;
		}
		else if ( category == "hairstyle" && colorIndex == 1 )
		{
			p = Colorx.PalleteMode.hair;
			modelColorIndex = 1;
		}

		List<Color> l = Colorx.GetColors( p );
		int count = l.Count;

		// Steps from the current colour's place in the palette (-1 when it is not there) and wraps
		// into the palette, e.g. 12 with 12 colours gives 0 and reports looped; an empty palette
		// divides by zero.
		int nextResult = l.IndexOf( element.GetColorFor( colorPropertyIds[ modelColorIndex ] ) ) + ( next ? 1 : -1 );
		looped = nextResult < 0 || nextResult >= count;
		nextResult = ( nextResult + count ) % count;

		Debug.Log( "Color index of " + category + " changed to " + nextResult + "/" + count + " on material. looped = " + looped );
		element.SetColorFor( colorPropertyIds[ modelColorIndex ], l[ nextResult ] );
		generator.SyncMatchedColors();
		return looped;
	}
}
