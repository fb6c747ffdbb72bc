/*
 * Shows a pop-up grid of clothing option icons. Clicking an owned option hands its
 * CharacterElement to the callback and closes the window; clicking one not owned only logs a store
 * message. DressupUI sets options, topLeft, scaleFromPoint and callback, then calls CalcSizes and
 * Activate on the static inst. Closing the window clears DressupUI.showCategoryElements, so that
 * category's colour swatches are drawn again.
 */
using UnityEngine;

internal class CharacterOptionUI : AnimatedWindow
{
	protected float width;
	protected float height;
	public Vector3 topLeft;
	public float size = 20.0f;
	public float spacing = 4.0f;
	public float margin = 15.0f;

	public float heightOffset = 20.0f;

	public int rows = 12;

	public GUIStyle style;
	public Texture2D[] options;

	public delegate void OptionSetCallback( CharacterElement element );
	public OptionSetCallback callback;

	public static CharacterOptionUI inst;

	protected override void OnDeactivated()
	{
		DressupUI.showCategoryElements = null;
	}

	protected override void OnActivating()
	{
	}

	protected override void OnStart()
	{
		// inst is only set here, so DressupUI can reach this window only after it has started.
		inst = this;
		CalcSizes();
	}

	public void CalcSizes(  )
	{
		// With the defaults, 12 * (4 + 20) + 15 + 15 = 318 wide.
		width = rows * ( spacing + size ) + margin + margin;
		// Height fits as many rows as the options fill, rows buttons to a row, e.g. 13 options
		// give 2 * (4 + 20) + 30 = 78.
		height = Mathf.CeilToInt( options.Length / (float)rows ) * ( spacing + size ) + margin + margin;

		float x = topLeft.x;
		float y = topLeft.y;

		windowRect = new Rect( x, y, width, height + heightOffset );
	}

	protected override void DoWindow( int id )
	{
		GUI.skin = skin;
		int n = 0;

		for ( int i = 0; i < options.Length; ++i )
		{
			Texture2D option = options[ i ];
			// Looks up the element by the texture's name with its first eight characters removed;
			// options with no matching element, or with a gender restriction that does not match,
			// are skipped.
			CharacterElement element = CharacterGenerator.FindElementEasily( option.name.Substring( 8 ) );
			if ( element == null )
				continue;
			if ( !element.MatchesGenderRestriction() )
				continue;

			bool locked = !element.Owned();

			GUI.color = new Color( 1, 1, 1, guiAlpha );
			// Placement uses n, which counts only drawn options, so skipped ones leave no gap. For
			// example, n = 13 with 12 rows gives column 1 and row 1, which is x = y = 15 + 24 = 39
			// before heightOffset.
			float x = margin + ( n % rows ) * ( size + spacing );
			float y = margin + ( n / rows ) * ( size + spacing );

			if ( GUI.Button( new Rect( x, y + heightOffset, size, size ), option, style ) )
			{
				if ( !locked )
				{
					callback( element );
					Deactivate();
				}
				else // locked
				{
					Debug.Log("Click thingy 1");
					GoToStoreFor( element );
				}
			}
			++n;
		}
	}

	public void GoToStoreFor( CharacterElement e )
	{
		Debug.Log( "Buy a " + e.name );
	}
}
