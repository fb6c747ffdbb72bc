/*
 * Builds a scrollable stats page. Start writes lifetime counters from HistoryManager, filters the
 * song list and creates one progress bar per song, stacked downward under barHolder. It then
 * scrolls to a focused song and fills a summary bar with the share of songs played fully. AddBar
 * places each bar at the field y, which Start resets before the loop, so bars are added top to
 * bottom in list order. Update drifts the holder upward until any key or touch, and turns the
 * scroller's pixel position into the holder's world position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class StatsPageManager : SingletonScript<StatsPageManager>
{
	public Camera secondCamera;
	public GameObject progressBarPrefab;
	public TextAsset testSong;
	public SongParser.Song currentSong;
	public GUISkin skin;
	public TextMesh totalCorrectText;
	public TextMesh consecutiveText;
	public TextMesh bestText;
	public EchoProgressBar totalSongsCorrectBar;
	public float barX = 10;
	public float startBarY = 200;
	public float barEachY = 50;
	public float barHolderDriftDelay = 1; //this delay is needed because we see a stutter when leaving song pages where the stats page is stuck barely offset from its destination position, and then drifting a bit at a time to there.  By waiting until the camera has finished transitioning we can avoid this entirely (hopefully)
	public float barHolderDriftSpeed = 1;
	public GameObject barHolder;
	public FullPageScrollManager barScroller;

	private float barHolderDriftCurrentSpeed;
	private bool stopDrift = false;

	/// <summary>
	/// Y position for the next bar; AddBar places a bar here and then lowers it by barEachY, e.g.
	/// 200, 150, 100 with the default values.
	/// </summary>
	private float y;

	public void Start()
	{
		SingletonScript<BuildMode>.i.UserSettingsTransposeOnParse = 0;

		string focusOnSong = null;
		// focusOnSong stays null unless the callback assigns it a string; a non-string value also
		// leaves it null through the as cast.
		SingletonScript<LoadingManager>.i.GetContext("FocusOnSong", (v) =>
			{
				focusOnSong = v as string;
			}
		);
		

		if (focusOnSong != null)
		{
			Debug.Log("Focus on " + focusOnSong);
		}

		totalCorrectText.text = "Total Correct Notes: " + SingletonScript<HistoryManager>.i.GetLifetimeCorrects();
		consecutiveText.text = "Correct Note Streak: " + SingletonScript<HistoryManager>.i.GetConsecutiveCorrect();
		bestText.text = "Best Streak: " + SingletonScript<HistoryManager>.i.GetBestStreakEver();

		List<SongParser.Song> songsToShow = SongList.i.GetNonHiddenSongs();
		// Songs with tabs are kept only when showRiffSongs is on and the platform is not Android;
		// songs without tabs are always kept.
		songsToShow = songsToShow.Where((arg) => !arg.HasTabs() || (BuildMode.i.showRiffSongs && Application.platform != RuntimePlatform.Android)).ToList();

		barScroller = barHolder.GetComponent<FullPageScrollManager>();
		barScroller.clampMin = Vector2.zero;
		// Scroll limit in screen pixels: the world height of all bars past the first eight,
		// divided by world units per pixel. With orthographicSize 5, a 1000 pixel screen and 20
		// songs this is (12 * 50) / 0.01 = 60000.
		float clampMax = ((songsToShow.Count-8) * barEachY) / (InputScaleFactor());
		barScroller.clampMax = new  Vector2(clampMax, clampMax);

		y = startBarY;
		int songsPlayed = 0;
		int songToLookAt = 0;
		int currentIndex = 0;
		foreach (var song in songsToShow)
		{
			int numberCorrect = song.songHistory.GetBestCorrectNotes();
			int numberTotal = song.GetTotalNoteCount();
			if (focusOnSong != null && focusOnSong == song.filename)
			{
				songToLookAt = currentIndex;
			}
			// A song counts as played correctly only when it has notes and its best run got every
			// one of them.
			if (numberTotal > 0 && numberCorrect >= numberTotal)
			{
				songsPlayed++;
			}
			GameObject bar = AddBar(song);
			bar.transform.parent = barHolder.transform;
			currentIndex++;
		}
		// Scrolls so the focused song sits four rows below the top, clamped at the first row;
		// index 10 becomes 6, index 2 becomes 0.
		songToLookAt = Mathf.Max(songToLookAt - 4, 0);
		barScroller.ScrollToYItem(songToLookAt * (barEachY / InputScaleFactor()));
		Debug.Log("Scrolling to index: " + songToLookAt + " Which is: " + barScroller.scrollPos.y);


		//make sure that the layer of all the children is the same as the layer of the holder
		int layer = barHolder.layer;
		Transform[] transformArr = barHolder.GetComponentsInChildren<Transform>(true);
		foreach (Transform t in transformArr)
		{
			t.gameObject.layer = layer;
		}

		string label="Songs Played Correctly: ";
		string bottomText = songsPlayed + " out of " + songsToShow.Count;
		float fraction = (float)songsPlayed / (float)songsToShow.Count;
		totalSongsCorrectBar.Setup(fraction, label, bottomText, false); 

	}

	/// <summary>
	/// World units per screen pixel for the main orthographic camera; the scroller works in pixels
	/// and the holder in world units, so this converts between them.
	/// </summary>
	public float InputScaleFactor()
	{
		return (2f*Camera.main.orthographicSize) / Screen.height;
	}

	public void Update()
	{
		
		// Any key or touch stops the drift for the rest of the page's life, since stopDrift is
		// never set back to false.
		if (Input.anyKey || Input.touchCount>0)
		{
			stopDrift = true;
		}

		// Drift only starts once the page has been open for the delay, and it ramps from zero to
		// full speed over the next two seconds.
		if (Time.timeSinceLevelLoad > barHolderDriftDelay && !stopDrift)
		{
			barHolderDriftCurrentSpeed = Mathf.Lerp(0, barHolderDriftSpeed, (Time.timeSinceLevelLoad-barHolderDriftDelay)/2.0f);
			// The speed is added once per frame, not scaled by frame time.
			barScroller.scrollPos += Vector3.up * barHolderDriftCurrentSpeed;
		}
		// Scroll pixels back to world units, clamped so the holder never sits below y 0.
		float pos = barScroller.scrollPos.y * (InputScaleFactor());
		pos = Mathf.Max(0,pos);
		barHolder.transform.position=new Vector3(0, pos, -4);

	}

	/// <summary>
	/// Scales s down to fit dest by dest.width over its widest measured width, clamped to 0.2..1; a
	/// 400 pixel string in a 200 pixel rect is drawn at 0.5. GUI.matrix is restored afterwards so
	/// later GUI calls are unaffected, and since it calls GUI.Label it belongs in an OnGUI pass.
	/// </summary>
	public void DrawScaledDownLabel(string s, Rect dest, string styleName)
	{
		GUIStyle lStyle = skin.GetStyle(styleName);
		float min;
		float max = 0;
		lStyle.CalcMinMaxWidth(new GUIContent(s),out min, out max);
		float f = Mathf.Clamp(dest.width/max, 0.2f, 1);
		Matrix4x4 oldmatrix = GUI.matrix ;
		GUI.matrix *= Matrix4x4x.ScaleAtOrigin(dest.center, Vector3.one * f);
		GUI.Label(dest, s, lStyle);
		GUI.matrix = oldmatrix;
	}

	public GameObject AddBar(SongParser.Song song)
	{
		string label=song.title;
		int numberCorrect = song.songHistory.GetBestCorrectNotes();
		int numberTotal = song.GetTotalNoteCount();
		string bottomText = numberCorrect + " / " + numberTotal;
		GameObject bar =GameObject.Instantiate(progressBarPrefab, new Vector2(barX,y), Quaternion.identity) as GameObject;
		EchoProgressBar prog = bar.GetComponent<EchoProgressBar>();
		if (!song.Unlocked())
		{
			prog.GreyOut();
		}
		// The fill ratio is read back from bottomText: "12 / 40" splits on "/" into "12 " and "
		// 40", giving 0.3.
		string[] stuffs=bottomText.Split(new string[]{"out of", "/"}, StringSplitOptions.None);
		float num1=float.Parse(stuffs[0].Trim());
		float num2=float.Parse(stuffs[1].Trim());
		prog.Setup(num1/num2, label, bottomText, false);
		// Unlocked songs push the game scene, the tab scene when the song has tabs; locked songs
		// replace this page with the song scroller opened on that song.
		prog.clickAction = delegate() {
			if (song.Unlocked())
			{
				Dictionary<string,object> context = SingletonScript<LoadingManager>.i.CreateEchoGameSongContext(song.filename, SingletonPAGGameScript.GameMode.SongMode);
				if (song.HasTabs()){
					SingletonScript<LoadingManager>.i.PushScene("GuitarTabPAG", context);
				}else{
					SingletonScript<LoadingManager>.i.PushScene("EchoGameScene", context);
				}
			}
			else
			{
				Dictionary<string,object> context = new Dictionary<string, object>();
				context.Add("Category","All");
				context.Add("ScrollToSongFilename",song.filename);
				SingletonScript<LoadingManager>.i.ReplaceScene("SongScroller", context, true);
			}
		};
		// The history button shows only once the song has been played.
		prog.seeHistory.gameObject.SetActive(song.songHistory.HasPlayedSong());
		prog.seeHistory.clickAction = delegate() {
			Dictionary<string,object> context = new Dictionary<string, object>();
			context.Add("ShowHistoryFor",song);
			SingletonScript<LoadingManager>.i.ReplaceScene("EchoHistoryScene", context, false);
		};
		y-= barEachY;
		return bar;
	}
}
