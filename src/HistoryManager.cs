/*
 * Keeps the current and best correct-note streaks and a lifetime note total in PlayerPrefs, and
 * counts beaten non-hidden songs for a leaderboard submission.
 */
using UnityEngine;
using System.Collections.Generic;

public class HistoryManager : SingletonScript<HistoryManager>
{
    public void CountAndSubmitSongsBeaten() {
        int songsBeaten = 0;
        List<SongParser.Song> songs = SingletonScript<SongList>.i.GetNonHiddenSongs();
        foreach(SongParser.Song song in songs) {
            if( song.songHistory.HasBeatSong() ) {
                songsBeaten++;
            }
        }
        StoreKitDelegate.SubmitLeaderboardSongsBeaten(songsBeaten);
    }

    public void AddIncorrectNote() {
        // A miss zeroes only the current streak, and the best streak stays as it was.
        PlayerPrefs.SetInt("ConsecutiveCorrect", 0);
    }

    public void AddConsecutiveCorrectNote() {
        int consecutiveCorrect = GetConsecutiveCorrect() + 1;
        PlayerPrefs.SetInt("ConsecutiveCorrect", consecutiveCorrect);
        int consecutiveCorrectEver = GetBestStreakEver();
        // The best is raised only when it is strictly beaten: a current streak of 4 and a best of
        // 4 become 5 and 5.
        if (consecutiveCorrect > consecutiveCorrectEver) {
            PlayerPrefs.SetInt("BestConsecutiveCorrect", consecutiveCorrect);
        }
    }
    
    public void SetLifetimeCorrect(int i) {
        // Overwrites the total rather than adding to it.
        PlayerPrefs.SetInt("totalNotes", i);
    }

    public int GetLifetimeCorrects() {
        return PlayerPrefs.GetInt("totalNotes", 0);
    }

    public int GetConsecutiveCorrect() {
        return PlayerPrefs.GetInt("ConsecutiveCorrect", 0);
    }

    public int GetBestStreakEver() {
        return PlayerPrefs.GetInt("BestConsecutiveCorrect", 0);
    }
}
