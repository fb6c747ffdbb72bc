/*
 * On start it logs an analytics event, rebuilds the scene stack with the dressing room beneath,
 * and replaces the current scene with the showcase; OnGUI only applies the skin.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConclusionGuitarUI : SingletonScript<ConclusionGuitarUI>
{
	public GUISkin skin;

	public void Start()
	{
		Dictionary<string, string> localytics = new Dictionary<string, string>();
		string localyticsEventName = "ConcludedGuitarLesson";

		FlurryAnalytics.logEventWithParameters( localyticsEventName, localytics, false );

		LoadingManager.i.ClearSceneStack();

		LoadingManager.i.PushSceneWithoutPlayingIt( BuildMode.i.DressingRoomScene() );

		LoadingManager.i.ReplaceScene( BuildMode.i.ShowcaseScene(), null, true );
	}

	public void OnGUI()
	{
		GUI.skin = skin;
	}
}
