/*
 * Shows a pop-up of colour swatches taken from Colorx for the current mode; clicking one passes
 * its Color to the callback and closes the window. DressupUI sets mode, topLeft and callback, then
 * calls CalcSizes, which reloads the colour list and so must follow any change of mode.
 */
using UnityEngine;
using System.Collections.Generic;

internal class ColorPalleteUI : AnimatedWindow
{
	protected float width = 340;
	protected float height = 320;
	public float sizeX = 30.0f;
	public float sizeY = 50.0f;
	public float spacing = 4.0f;
	public float margin = 15.0f;

	public Vector3 topLeft;
	public Texture2D swatch;
	public Texture2D swatchOverlay;
	public int rows = 12;
	public GUIStyle style;

	List<Color> colors;

	public Colorx.PalleteMode mode;

	public delegate void ColorSetCallback( Color color );
	public ColorSetCallback callback;

	public static ColorPalleteUI inst;

	protected override void OnActivating()
	{
	}

	protected override void OnStart()
	{
		inst = this;
		CalcSizes();
	}

	public void CalcSizes(  )
	{
		colors = Colorx.GetColors( mode );
		width = rows * ( spacing + sizeX ) + margin + margin;
		// The height is sized for a single row of sizeY-tall swatches.
		height = ( spacing + sizeY ) + margin + margin;

		float x = topLeft.x;
		float y = topLeft.y;

		windowRect = new Rect( x, y, width, height );
	}

	protected override void DoWindow( int id )
	{
		GUI.skin = skin;

		for ( int i = 0; i < colors.Count; ++i )
		{
			Color color = colors[ i ];

			// Each swatch is tinted with its own colour and faded with the window's alpha.
			GUI.color = new Color( color.r, color.g, color.b, guiAlpha );
			float x = margin + ( i % rows ) * ( sizeX + spacing );
			float y = margin + ( i / rows ) * ( sizeY + spacing );
			if ( GUI.Button( new Rect( x, y, sizeX, sizeY ), string.Empty, style ) )
			{
				callback( colors[ i ] );
				Deactivate();
			}
			// The overlay is drawn in untinted white over each swatch.
			if ( swatchOverlay )
			{
				GUI.color = new Color( 1, 1, 1, guiAlpha );
				GUI.DrawTexture( new Rect( x, y, sizeX, sizeY ), swatchOverlay );
			}
		}
	}
}
