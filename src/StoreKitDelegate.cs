/*
 * Builds store and leaderboard identifiers by appending a build-dependent suffix to keys. It also
 * maps song filenames and pack names to the song keys that each product unlocks. Purchase
 * restoring and product unlocking do nothing here, and a product info request only logs a message.
 * SetupItems runs from both SingletonCreated and Start but fills the table only once. Because it
 * reads the song list, songs must be loaded before the first call.
 */
using UnityEngine;
 
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class StoreKitDelegate : SingletonScript<StoreKitDelegate> 
{
	protected Dictionary<string, string[]> productUnlockKeys = new Dictionary<string, string[]>();

	/// <summary>
	/// The first matching build mode wins, and the free-version flag is checked only after all
	/// build modes. A NoteRacer build with instrument "piano" gets "_pianoRacer".
	/// </summary>
	public static string suffix {
		get
		{
			if(SingletonScript<BuildMode>.i.buildMode == BuildMode.BuildTypeMode.StandaloneEcho)
			{
				return SingletonScript<BuildMode>.i.SuffixForInstrument();
			}
			if(SingletonScript<BuildMode>.i.buildMode == BuildMode.BuildTypeMode.JumpDuck)
			{
				return "_chordRacer";
			}
			if(SingletonScript<BuildMode>.i.buildMode == BuildMode.BuildTypeMode.NoteRacer)
			{
				return "_"+ SingletonScript<BuildMode>.i.currentInstrument + "Racer";
			}
			if(SingletonScript<BuildMode>.i.buildMode == BuildMode.BuildTypeMode.GuitarLesson)
			{
				return "_guitar";
			}
			if(SingletonScript<NativeCodeManager>.i.freeVersion)
			{
				return FREE_SUFFIX;
			}
			return string.Empty; 
		}
			
	}
    
	public static void SubmitLeaderboardBestStreak(int score)
	{
		SubmitLeaderboard("bestStreak",score);
	}
	  
	public static void SubmitLeaderboardTotalNotes(int score)
	{
		SubmitLeaderboard("totalNotes",score);
	}
	public static void SubmitLeaderboardSongsBeaten(int score)
	{
		SubmitLeaderboard("songsBeaten",score);
	}
	public static void SubmitLeaderboard(string key, int score)
	{
		SingletonScript<GameCenterManager>.i.SetLeaderboardScore(key+suffix, score);
	}

    public static string KeyToIdentifier(string key)
    {
		return key + suffix;
    }
    
    /// <summary>
    /// Reverses KeyToIdentifier when the identifier ends in the current suffix: "song_free" with
    /// suffix "_free" gives "song". An identifier shorter than the suffix makes Substring throw.
    /// </summary>
    public static string IdentifierToKey(string identifier)
    {
		return identifier.Substring(0, identifier.Length - suffix.Length);
    }
    
    public override void SingletonCreated() {
        base.SingletonCreated();
        SetupItems();
    }
 
    protected void SetupItems()
    {
    	// A non-empty table means setup has already run, so the second call returns early.
    	if(productUnlockKeys.Count>0)
    	{
    		return;
    	}
    	// Seeding this entry makes Count non-zero even when no song qualifies, so the table is
    	// never refilled later.
    	productUnlockKeys["all_recorder_lessons"] = new string[]{};
		foreach(SongParser.Song s in SingletonScript<SongList>.i.GetNonHiddenSongs())
		{
			{
				string songKey = s.filename;
				
				productUnlockKeys[s.filename] = new []{songKey};
				// Each pack entry collects the keys of all its songs by copying its array and
				// appending: a song in pack P adds its filename to P's array.
				foreach(string packString in s.songpacks)
				{
				 	var list = productUnlockKeys.ContainsKey(packString)?productUnlockKeys[packString] : new string[]{};
				 	var l2 = new List<string>(list);
				 	l2.Add(songKey);
				 	productUnlockKeys[packString] = l2.ToArray();
				}
			}
		}
    }
    
    public void RequestProductInfo() 
    {
		Debug.Log("Product info cannot be requested on this platform");
    }
 
    protected void Start() {
        SetupItems();
    }
     
    public void RestorePurchases()
    {
    }
    
    public void UnlockProduct(string productIdentifier)
    {
    }
    protected static string FREE_SUFFIX = "_free";
}
