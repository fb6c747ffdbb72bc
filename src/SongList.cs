/*
 * Loads song files into one list, with per-category lists and named song packs, and answers
 * lookups by filename and pack name. SingletonCreated parses each text asset and an optional
 * testing song, dropping duplicates, failures and filtered songs. It then sorts the list and,
 * outside scholastic mode, requests store product info. Loading happens once, because a non-empty
 * list makes SingletonCreated return. ResetSongs clears first to force a reload. Purchase and
 * unlock flags live in PlayerPrefs under derived keys.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class SongList : SingletonScript<SongList>
{
    /// <summary>
    /// A named group of songs, built from each song's songpacks entries.
    /// </summary>
    public class SongPack
    {
        public SongScroller2.SongPackItem2 songPackItem = null;
        
        public string name = null;
    
    	public List<SongParser.Song> songs = new List<SongParser.Song>();
    	
    	public List<string> categories = new List<string>(); 
    	 
    }

    public TextAsset[] songs;

    List<SongParser.Song> _songList = new List<SongParser.Song>();
     
    List<SongPack> _songPacks = new List<SongPack>();
    
    /// <summary>
    /// Maps each category name to its songs. A song with several categories appears in each of
    /// those lists.
    /// </summary>
    public Dictionary<string, List<SongParser.Song>> songsByCategory = new Dictionary<string,List<SongParser.Song>>();

    /// <summary>
    /// Returns true for every song, so the unlock branches of the sort always tie.
    /// </summary>
    public static bool SongUnlocked(SongParser.Song s) 
    { 
        return true;
    }

    /// <summary>
    /// Stores the flag under key + "_Purchased"; key "song1" gives "song1_Purchased".
    /// </summary>
    public static void MarkPurchased(string key)
    {
        PlayerPrefs.SetInt(key+"_Purchased", 1);
    }

    public static bool IsPurchased(string key) 
    {
        return PlayerPrefs.GetInt(key+"_Purchased", 0) == 1;
    }
	
    /// <summary>
    /// Reads the flag that MarkUnlocked writes. A missing entry reads as 0, which means locked.
    /// </summary>
    public static bool IsUnlocked(string songFilename) 
    {
        return PlayerPrefs.GetInt("Unlocked_" + songFilename, 0) == 1;
    }
	
    public static void MarkUnlocked(string key)
    {
        PlayerPrefs.SetInt("Unlocked_" + key, 1);
    }	



    /// <summary>
    /// Lists and categories are cleared before SingletonCreated runs, because it returns early
    /// while songs are already loaded.
    /// </summary>
    public void ResetSongs()
    {
        _songList.Clear();
        _songPacks.Clear();
        songsByCategory.Clear();
        SingletonCreated();
    }


	
	
	/// <summary>
	/// Adds a song unless a song with the same filename, compared case-insensitively, is already
	/// listed, or one of the filters drops it. A new song is filed under each of its categories
	/// and, unless packs are hidden, under each of its packs.
	/// </summary>
	public void ParseAndAddSong( TextAsset ta )
	{
        // The duplicate check runs before parsing, so a second asset with the same name is never
        // parsed.
        if(GetSong(ta.name) != null)
        {
            return;
        }
        
        
        SongParser.Song s = SongParser.ParseSong(ta.text, ta.name);
        
        
        // With the public-domain-only setting, a song is kept only if it is marked showInALZ or is
        // a default song.
        if( SingletonScript<BuildMode>.i.showOnlyPublicDomainSongs && !s.showInALZ && !s.defaultSong)
        {
            return;   
        }
        
        if( SingletonScript<PersistManager>.i.scholasticMode && s.showHalLeonardLogo)
        {
            return;   
        }
        
        
        // Any song with the logo flag set is dropped, whatever the mode.
        if(s.showHalLeonardLogo)
        {
            return;
        }
		
        _songList.Add( s );
        
       foreach(string cat in s.categories)
       {
        // Each category's list is created the first time that category is seen.
        if(!songsByCategory.ContainsKey(cat))
        {
            songsByCategory[cat] = new List<SongParser.Song>();
        }
        songsByCategory[cat].Add(s);
        }



        // When packs are hidden, no SongPack objects are created and GetSongPacks stays empty.
        if(!SingletonScript<BuildMode>.i.HideSongPacks)
        {
		    foreach(string p in s.songpacks )
		    {
                SongPack pack = GetSongPack(p);
                if(pack==null)
                {
                    pack = new SongPack();
                    pack.name = p;
                    _songPacks.Add( pack );
                }

                pack.songs.Add( s );
		    }
        }

	}
    
    public override void SingletonCreated()
    {
        Debug.Log("Singleton created for song list. Current song list count:" + _songList.Count + " and raw song list: " + SingletonScript<SongList>.i.songs.Length);
        // Returning while songs exist turns repeat calls into no-ops; ResetSongs relies on
        // clearing first.
        if(_songList.Count>0)
        {
            return;
        }
        _songList.Clear();
        _songPacks.Clear();
        
        foreach( TextAsset ta in SingletonScript<SongList>.i.songs )
        {
            // A song file with a fault is reported by name and skipped, so the others still load.
            try { ParseAndAddSong(ta); } catch (Exception e) { Debug.LogError(e.Message); }
        }

		if(SingletonPAGGameScript.parentInstance != null)
        {
			ParseAndAddSong(SingletonPAGGameScript.parentInstance.testingSong);
		}
        
        // Sort order: unlocked songs first; then, unless the store is disabled, default songs
        // before the rest; then by title using TitularCompare.
        _songList.Sort(
                (a,b)=>
                {
                    bool axapplyingforwhatever = SongUnlocked(a);
                    bool bxpplyingforwhatever = SongUnlocked(b);
                          
                    if(axapplyingforwhatever && !bxpplyingforwhatever)
                        return -1;
                    
                        if(!axapplyingforwhatever && bxpplyingforwhatever)
                        return 1;
        {		
					if( !SingletonScript<BuildMode>.i.StoreDisabled() && a.defaultSong == true && !b.defaultSong)
					return -1;
					
				if( !SingletonScript<BuildMode>.i.StoreDisabled() && a.defaultSong == false && b.defaultSong)
					return 1;
		}

                    
                    return TitularCompare(a.title, b.title); 
                }
        );
		
        if(SingletonScript<PersistManager>.i.scholasticMode)
        {
			Debug.Log("Songs loaded: Current song list count:" + _songList.Count
				+ " out of songfile list: " + SingletonScript<SongList>.i.songs.Length);
        } 
        else
        {
			Debug.Log("Songs loaded: Current song list count:" + _songList.Count
				+ " out of songfile list: " + SingletonScript<SongList>.i.songs.Length + " Requesting product info at: " + Time.realtimeSinceStartup);
        	SingletonScript<StoreKitDelegate>.i.RequestProductInfo();            
        }
    }
	
	
	
	   /// <summary>
	   /// Counts only songs that had a history and whose DeleteSongHistory returned true.
	   /// </summary>
	   public void DeleteAllSongHistory()
	   {
			int count = 0;
	       foreach(var song in _songList)
	       {
	           if(song.songHistory!=null && song.DeleteSongHistory())
				{
	               count++;
				}
	       }
			Debug.Log("Deleted song history files: " + count);
	   }
	


	/// <summary>
	/// Puts riff-mode items after all others. Two riff items, or two non-riff items, tie.
	/// </summary>
	public static int RiffTypeCompare(SongScroller2.SongItem2 x, SongScroller2.SongItem2 y)
	{
	    if(x.riffMode && y.riffMode)
	    {
	        return 0;
	    }
	    
	    if(x.riffMode)
	    {
	        return 1;
	    }
	    
	    if(y.riffMode)
	    {
	        return -1;
	    }
	    return 0;
	}

	/// <summary>
	/// The two named packs always sort first, the Mega pack before the other. A leading "The" is
	/// ignored, so "The Cure" sorts as "Cure".
	/// </summary>
	public static int TitularCompare(string aa, string bb)
	{
		
		string a = aa;
		string b = bb;
			// Equal titles tie before the pack checks, so two identical pack names return 0
			// instead of -1.
			if(a == b)
			{
				return 0;
			}
			
			if(a == "Mega Song Pack")
			{
				return -1;
			}
			
			// The Major Scale pack sorts before everything except the Mega pack. When b is the
			// Mega pack, the later check returns 1.
			if(a == "Major Scale Song Pack" && b != "Mega Song Pack")
			{
				return -1;
			}
			
			if(b == "Mega Song Pack")
			{
				return 1;
			}
			
			if(b == "Major Scale Song Pack")
			{
				return 1;
			}
		
	    // Substring(3) removes only "The" and leaves a space, which Trim removes below. The prefix
	    // test ignores case, so "THE Who" sorts as "Who".
	    if(a.StartsWith("The ", StringComparison.InvariantCultureIgnoreCase))
	    {
	        a = a.Substring(3);
	    }
	    if(b.StartsWith("The ", StringComparison.InvariantCultureIgnoreCase))
	    {
	        b = b.Substring(3);
	    }
	    // String.Compare with two strings uses the current culture and is case-sensitive.
	    return String.Compare(a.Trim(), b.Trim());
	}



 
    /// <summary>
    /// Linear search that compares lowercased names on both sides. Returns null when no song
    /// matches.
    /// </summary>
    public SongParser.Song GetSong( string filename )
    {
        foreach( SongParser.Song s in _songList )
        {
            if( s.filename.ToLower() == filename.ToLower() )
            {
                return s;
            } 
        } 
        return null; 
    }

    /// <summary>
    /// Returns the live internal list, so a caller that changes it changes the song list itself.
    /// </summary>
    public List<SongParser.Song> GetAllSongs()
    {
        return _songList;
    }

    /// <summary>
    /// Keeps only songs that are both not hidden and marked default. The result is a new list.
    /// </summary>
    public List<SongParser.Song> GetNonHiddenSongs()
    {
        return _songList.Where((arg) => !arg.hideInSongList && arg.defaultSong).ToList();
    }

    /// <summary>
    /// Pack names must match exactly, including case. Returns null when no pack matches.
    /// </summary>
    public SongPack GetSongPack( string name )
    {
        foreach( SongPack pack in _songPacks )
        {
            if( pack.name == name )
            {
                return pack;
            }
        }
        return null;
    }
	
	public List<SongPack> GetSongPacks()
	{
	    return _songPacks;	
	}
 
}
