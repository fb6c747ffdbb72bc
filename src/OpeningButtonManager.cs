/*
 * Handles the opening menu. Song buttons load the echo game with the chosen song file, other
 * buttons switch to the song scroller or instrument selection, and a calibration button is drawn
 * when cheat mode is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class OpeningButtonManager : SingletonScript<OpeningButtonManager> 
{
	public Image instrumentImage;
	public Text instrumentName;

	public void Start()
	{
		// The instrument name and picture are shown only in scholastic mode.
		if (PersistManager.i.scholasticMode)
		{
			instrumentName.text = BuildMode.i.displayName;
			instrumentImage.sprite = BuildMode.i.instrumentSelectionSprite;
		}
		else
			instrumentImage.gameObject.SetActive(false);
	}

	public void PlaySong(string title)
	{
		// The song title reaches the loaded scene as its SongFilename context entry.
		var c = new Dictionary<string, object>();
		c.Add("SongFilename", title);

		LoadingManager.i.ReplaceScene("EchoGameScene", c, true);
	}

	public void HotCrossBuns()
	{
		PlaySong("HotCrossBuns");
	}

	public void JesuJoyOfMansDesire()
	{
		PlaySong("JesuJoyOfMansDesire");
	}

	public void DannyBoy()
	{
		PlaySong("DannyBoy");
	}

	public void SongScroller()
	{
		LoadingManager.i.ReplaceScene("SongScroller", true);
	}

	public void InstrumentSelectionScroller()
	{
		LoadingManager.i.PushScene("InstrumentSelectionScroller");
	}

	public void OnGUI()
	{
		if (!NativeCodeManager.i.showCheatModeButton)
			return;
		
		if (GUI.Button(new Rect(10, Screen.height - 40, 250, 30), "Development Calibration Tools"))
			LoadingManager.i.ReplaceScene("FFTSpectrumTest", true);
	}
}
