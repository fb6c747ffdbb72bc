/*
 * Draws a bar chart of a song's past scores. Start takes the song from the loading context key
 * "ShowHistoryFor" and falls back to "ChromaticScale", then hands it to MakeBoxes. MakeBoxes
 * clears the old bars, places one BarGraphBox per nonzero score from left to right, labels each
 * with its date and either its play time or "Quit", and makes each bar push the score scene for
 * that play.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class EchoHistoryManager : SingletonScript<EchoHistoryManager>
{
	public TextMesh songTitle;
	public TextMesh summaryText;
	
	public Transform bottomLeftCorner;
	
	public GameObject barGraphPrefab;
	public Transform junkGoesHere;
	
	public float fullHeight = 10, maxBarWidth = 3f, minBarWidth = 0.4375f, spacing = 0.2f, boxRadius = 0.1f, minHeight = 0.1f, totalChartWidth = 3.5f;
	
	public float hideTextUnderWidth = .3f;
	
	public void Start()
	{
		SongParser.Song song = null;
		SingletonScript<LoadingManager>.i.GetContext("ShowHistoryFor", delegate(object v) { song = (SongParser.Song)v; });
		if(song == null)
		{
			song = SingletonScript<SongList>.i.GetSong("ChromaticScale");
		}
		
		songTitle.text = song.title;
		
		MakeBoxes(song);
	}
	public void ShowMessage(string s)
	{
		SingletonDialog<MsgBox>.i.ShowOKMessage (s);
	}
	
	public void MakeBoxes(SongParser.Song currentSong)
	{
		
		
		foreach(Transform t in junkGoesHere)
		{
			GameObject.Destroy(t.gameObject);
		}
		
		SongHistory songHistory = currentSong.songHistory;
		
		List<int> scores = songHistory.GetScores ();
		
		
		// With 5 scores: 3.5 / 5 - 0.2 = 0.5, which falls inside [0.4375, 3]. With 10 scores: 0.15
		// is raised to 0.4375. With 0 scores the float division gives infinity and Min caps it at
		// 3, while the loop then runs zero times.
		float boxWidth = Mathf.Max(minBarWidth, Mathf.Min(maxBarWidth, totalChartWidth / scores.Count - spacing));
		
		int howManyBoxesWePutOnScreen = 0;
		for(int i=0;i<scores.Count;i++)
		{
			// Zero scores produce no bar, but i still counts plays, so date lookups and the
			// LoadSongIndex stay aligned with the history. howManyBoxesWePutOnScreen counts placed
			// bars only, so there are no gaps on screen.
			if(scores[i] == 0)
				continue;
			
			string boxText = scores[i]+"/"+currentSong.GetTotalNoteCount();
			
			GameObject box = (GameObject)GameObject.Instantiate(barGraphPrefab);
			box.transform.parent = junkGoesHere;
			BarGraphBox bgb = box.GetComponent<BarGraphBox>();
			bgb.chartWidth = boxWidth;
			if(bgb.ChartWidth () < hideTextUnderWidth)
			{
				boxText = string.Empty;
				bgb.text.gameObject.SetActive(false);
			}
			
			Vector3 position = bottomLeftCorner.position + 
				new Vector3(spacing + howManyBoxesWePutOnScreen * (bgb.ChartWidth () + spacing), spacing/2, 0);
			bgb.boxHeight = Mathf.Max( minHeight, fullHeight * ((float)scores[i] / (float)currentSong.GetTotalNoteCount ()) );
			bgb.UpdateImageTo(position, boxRadius);
			bgb.text.text = boxText;
			
			string date = songHistory.GetDateFor(FindSongHistory.SpecificPlay, i);
			string playerQuit = songHistory.GetValueFor(SavedDataType.PlayerQuit, FindSongHistory.SpecificPlay, i);
			// Only the exact string "False" shows a play time; any other value, including null,
			// shows "Quit".
			if(playerQuit == "False")
			{
				string timePlayed = songHistory.GetValueFor(SavedDataType.TimePlayed, FindSongHistory.SpecificPlay, i);
				if(timePlayed == null)
					timePlayed =string.Empty;
				float time = 0;
				float.TryParse (timePlayed, out time);
				bgb.dateText.text = date + "\n" + Mathf.RoundToInt(time) + " sec";
			}
			else
			{
				bgb.dateText.text = date + "\nQuit";
			}
			
			// Copied so that each closure captures this iteration's play index.
			int index = i;
			bgb.action = delegate() { 
				
				Dictionary<string, object> di = new Dictionary<string, object>();
				di["Song"] = currentSong;
				di["LoadSongIndex"] = index;
				di["Mode"] = SingletonPAGGameScript.GameMode.CameFromHistory;
				di["showRecordedStuff"] = false;
				SingletonScript<LoadingManager>.i.PushScene("EchoScoreScene", di);
			};
			box.transform.position = position;
			howManyBoxesWePutOnScreen += 1;
		}
		// Allows scrolling one unit per 8 bars beyond the first 8. With 12 bars: 12 / 8 - 1 + 0.05
		// = 0.55. With 7 or fewer bars the result is negative and clamps to 0.
		SingletonScript<FullPageScrollManager>.i.clampMin = -Vector2.right * Mathf.Max(0, (howManyBoxesWePutOnScreen/8f) - 1 + 0.05f);
	}
}
