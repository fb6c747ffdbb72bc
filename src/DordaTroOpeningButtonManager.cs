/*
 * Pushes the SongScroller scene through LoadingManager when UNDERSTAND is called.
 */
using UnityEngine;

public class DordaTroOpeningButtonManager : SingletonScript<DordaTroOpeningButtonManager>
{
	public void UNDERSTAND()
	{
		LoadingManager.i.PushScene("SongScroller");
	}
}
