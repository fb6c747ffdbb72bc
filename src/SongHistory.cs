/*
 * Holds one song's play history as a string dictionary and saves it as key:value lines in a
 * per-song file under the persistent data path. Each key is a SavedDataType name, usually followed
 * by a dash and a play index, and for note scores also by a note. During a play,
 * AddSingleNoteRecord and SongFinished write records for currentPlayCount, and MarkNewHighScore
 * may point HighScorePlayIndex at it. EndRecord then advances the count and rewrites the file.
 * Readers turn BestPlay, the previous play or a specific index into a key, and TableOneString
 * flattens the plays into comma-separated rows.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using System.Globalization;

public class SongHistory
{
    public string songFilename;
    public SongParser.Song song;

    /// <summary>
    /// Play index of the best score. MarkNewHighScore copies currentPlayCount into it, so it must
    /// run before EndRecord advances the count.
    /// </summary>
    public int HighScorePlayIndex;
    /// <summary>
    /// The index the current play records under. EndRecord advances it, so starting from 0, after
    /// three finished plays it is 3 and the previous play is 2.
    /// </summary>
    public int currentPlayCount;

    /// <summary>
    /// Set by LoadSongData, and the GetData accessors load lazily on first use. Loading replaces
    /// the dictionary, so any records added before the first load are dropped.
    /// </summary>
    private bool loaded;
    private bool loadedBasicData;

    Dictionary<string, string> data = new Dictionary<string, string>();

    /// <summary>
    /// Collects the Score-N entries ordered by N and returns only the scores: Score-2 = 30 and
    /// Score-0 = 12 give [12, 30]. Unparsable values count as 0. Reads data directly, without
    /// loading it first.
    /// </summary>
    public List<int> GetScores() {
        SortedDictionary<int, int> sorted = new SortedDictionary<int, int>();
        string scoreKeyMinusNumberPart = SavedDataType.Score + "-";
        foreach(KeyValuePair<string, string> kvp in data) {
            if (kvp.Key.StartsWith(scoreKeyMinusNumberPart)) {
                int recordNum = kvp.Key.Substring(scoreKeyMinusNumberPart.Length).ToInt(-1);
                int score = kvp.Value.ToInt(0);
                sorted.Add(recordNum, score);
            }
        }
        return sorted.Values.ToList();
    }

    public void AddSingleNoteRecord(string note, string ratio) {
        // The key is NoteScore-<play>-<note>, and TableOneString expects the ratio as
        // correct/total text.
        RecordString(SavedDataType.NoteScore, currentPlayCount + "-" + note, ratio);
    }

    public void SongFinished(int corrects, string dateString, string timeOfDayString, float time, bool playerQuit) {
        RecordString(SavedDataType.Score, string.Empty + currentPlayCount, string.Empty + corrects);
        RecordString(SavedDataType.Date, string.Empty + currentPlayCount, dateString);
        RecordString(SavedDataType.TimeOfDay, string.Empty + currentPlayCount, timeOfDayString);
        RecordString(SavedDataType.TimePlayed, string.Empty + currentPlayCount, string.Format("{0:0.00}", time));
        RecordString(SavedDataType.PlayerQuit, string.Empty + currentPlayCount, playerQuit.ToString());
        RecordString(SavedDataType.InstrumentName, string.Empty + currentPlayCount, SingletonScript<BuildMode>.i.displayName);
    }

    public string GetPlayRecord(SavedDataType key, int playCount) {
        return GetPlayRecord(key.ToString(), playCount);
    }

    public string GetPlayRecord(string key, int playCount) {
        string desiredRecord = key + "-" + playCount;
        if (GetData().ContainsKey(desiredRecord)) {
            return GetData()[desiredRecord];
        }
        return null;
    }

    public string GetDateFor(FindSongHistory showDataFor, int specificIndex = -1) {
        string val = GetValueFor(SavedDataType.Date, showDataFor, specificIndex);
        // Falls back to "Earlier" when the chosen play has no date.
        return val != null ? val : "Earlier";
    }

    public string GetTimeOfDayFor(FindSongHistory showDataFor, int specificIndex = -1) {
        string val = GetValueFor(SavedDataType.TimeOfDay, showDataFor, specificIndex);
        return val != null ? val : string.Empty;
    }

    public DateTime GetMostRecentPlayDate() {
        string dateString = GetValueFor(SavedDataType.Date, FindSongHistory.PreviousPlay, -1);
        string timeString = GetValueFor(SavedDataType.TimeOfDay, FindSongHistory.PreviousPlay, -1);

        string combinedDateTime = dateString + " " + timeString;
        DateTime dt = DateTime.MinValue;
        // Parsed in the invariant culture with the format MM-dd-yy h:mm:ss tt. A missing or
        // differently formatted record makes the parse fail, and DateTime.MinValue is returned.
        DateTime.TryParseExact(combinedDateTime, "MM-dd-yy h:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
        return dt;
    }

    public string GetValueFor(SavedDataType dataType, FindSongHistory showDataFor, int specificIndex = -1) {
        // BestPlay uses HighScorePlayIndex, and every other choice uses the last finished play,
        // currentPlayCount - 1. SpecificPlay then overrides this with the given index.
        int desiredIndex = showDataFor == FindSongHistory.BestPlay ? HighScorePlayIndex : currentPlayCount - 1;
        if (showDataFor == FindSongHistory.SpecificPlay) {
            desiredIndex = specificIndex;
        }
        string desiredRecord = dataType + "-" + desiredIndex;
        try {
            // No match throws and gives null.
            KeyValuePair<string, string> firstNoteRecordAndValue = data.First(kvp => kvp.Key == desiredRecord);
            return firstNoteRecordAndValue.Value;
        } catch {
            return null;
        }
    }

    public List<KeyValuePair<string, string>> GetNoteScoresFor(FindSongHistory findSong, int specificIndex = -1) {
        int desiredRecord = findSong == FindSongHistory.BestPlay ? HighScorePlayIndex : currentPlayCount - 1;
        if (findSong == FindSongHistory.SpecificPlay) {
            desiredRecord = specificIndex;
        }
        // The trailing dash keeps play 1 from matching play 12, because NoteScore-1- is not
        // contained in NoteScore-12-....
        List<KeyValuePair<string, string>> allNoteRecords = data.Where(kvp => kvp.Key.Contains(SavedDataType.NoteScore + "-" + desiredRecord + "-")).ToList();
        return allNoteRecords;
    }

    public void MarkNewHighScore() {
        HighScorePlayIndex = currentPlayCount;
    }
    
    public void EndRecord(){
        // The count is advanced before saving, so the file stores the index the next play will
        // use.
        currentPlayCount += 1;
        
        SaveSongData();
    }

    public bool HasPlayedSong() {
        // True once the best play has a Score record; with both counters at 0, that means play 0
        // has finished.
        return data.ContainsKey(SavedDataType.Score + "-" + HighScorePlayIndex);
    }

    public bool HasBeatSong() {
        int beatScore = 0;
        // BeatSong is stored under its bare name. A missing or non-numeric value leaves beatScore
        // at 0, so only a nonzero integer counts as beaten.
        string beatString = GetData(SavedDataType.BeatSong);
        if (!int.TryParse(beatString, out beatScore)) {
            //No score exists;
        }
        return beatScore != 0;
    }

    public int GetBestCorrectNotes() {
        string ret = GetPlayRecord(SavedDataType.Score.ToString(), HighScorePlayIndex);
        return ret == null ? 0 : int.Parse(ret);
    }

    public Dictionary<string, string> GetData() {
        if (!loaded) {
            LoadSongData();
        }
        return data;
    }

    public string GetData(SavedDataType key) {
        if (!loaded) {
            LoadSongData();
        }
        return data.ContainsKey(key.ToString()) ? data[key.ToString()] : string.Empty;
    }

    public void RecordString(SavedDataType type, string keySuffix, string val){
        string key = type.ToString();
        if (keySuffix != null) {
            key += "-" + keySuffix;
        }
        // Only logs the error: the value is still stored, and on reload the line is split at its
        // first colon, so such a key comes back cut short.
        if (key.Contains(":")) {
            Debug.LogError("Don't put colons in the key, they are delimiters for the internal file format!");
        }
        data[key] = val;
    }

    /// <summary>
    /// Stores the value under the bare type name, which is the form GetData(SavedDataType) looks
    /// up.
    /// </summary>
    public void RecordString(SavedDataType key, string data) {
        RecordString(key, null, data);
    }
    
    public void SaveSongData(){
        string path = Application.persistentDataPath + "/SavedData-" + song.filename;
        // CreateText overwrites any earlier file, so each save rewrites the whole history.
        StreamWriter sw = File.CreateText(path);
        
        // The two counters go first as plain key:value lines, and LoadSongData takes them back out
        // of the dictionary.
        sw.WriteLine("currentPlayCount:" + currentPlayCount);
        sw.WriteLine("HighScorePlayIndex:" + HighScorePlayIndex);
        foreach (string key in data.Keys) {
            sw.WriteLine(key + ":" + data[key]);
        }
        
        sw.Close();
        Debug.Log("File written to: " + path);
    }

    public bool DeleteSongHistory() {
        string path = Application.persistentDataPath + "/SavedData-" + song.filename;
        if (File.Exists(path)) {
            Debug.Log("Deleting file: " + path);
            File.Delete(path);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Does nothing if either flag is set; otherwise it runs the full load, which sets both flags,
    /// so repeat calls do nothing.
    /// </summary>
    public void LoadBasicSongData() {
        if (loaded) {
            return;
        }
        if (loadedBasicData) {
            return;
        }

        loadedBasicData = true;
        LoadSongData();
    }

    public void LoadSongData() {
        // The flags are set before the file check, so a song with no saved file counts as loaded,
        // with an empty dictionary and unchanged counters.
        loadedBasicData = true;
        loaded = true;
        data = new Dictionary<string, string>();
        
        string path = Application.persistentDataPath + "/SavedData-" + song.filename;
        if (!File.Exists(path)) {
            return;
        }
        using (StreamReader sr = new StreamReader(path)) {
            while (sr.Peek() >= 0) {
                string line = sr.ReadLine();
                if (line.Length <= 0) {
                    continue;
                }
                // Splits at the first colon only, so values may hold colons: TimeOfDay-2:4:05:09
                // PM gives the key TimeOfDay-2 and the value 4:05:09 PM.
                string[] pair = line.Split(new char[] { ':' }, 2);
                data[pair[0]] = pair[1];
            }
            // The counters are read from their own lines and then removed, so data holds only play
            // records.
            currentPlayCount = data["currentPlayCount"].ToInt(0);
            data.Remove("currentPlayCount");
            HighScorePlayIndex = data["HighScorePlayIndex"].ToInt(0);
            data.Remove("HighScorePlayIndex");
        }

    }

    /// <summary>
    /// Adds the record to d under its play number when the key starts with the type name and a
    /// dash.
    /// </summary>
    private void AddRecord(SortedDictionary<int, string> d, SavedDataType dataKey, KeyValuePair<string, string> kvp) {
        string scoreKey = dataKey + "-";
        if (kvp.Key.StartsWith(scoreKey)) {
            int recordNum = kvp.Key.Substring(scoreKey.Length).ToInt(-1);
            d.Add(recordNum, kvp.Value);
        }
    }

    /// <summary>
    /// Builds comma-separated rows, one per play with a nonzero score, in play order. Each row
    /// holds the title, date, time of day, percent of the song's total notes, correct count,
    /// duration and quit flag, followed by note,correct,percent triples, and a blank line ends the
    /// table. For example, 45 correct out of 60 notes gives 75.00%.
    /// </summary>
    public string TableOneString() {
        if (data == null || data.Count <= 0) {
            return string.Empty;
        }
        int perfectScore = song.GetTotalNoteCount();
        string ret = string.Empty;

        SortedDictionary<int, string> scores = new SortedDictionary<int, string>();
        SortedDictionary<int, string> dates = new SortedDictionary<int, string>();
        SortedDictionary<int, string> timeOfDays = new SortedDictionary<int, string>();
        SortedDictionary<int, string> timesPlayed = new SortedDictionary<int, string>();
        SortedDictionary<int, string> playerQuits = new SortedDictionary<int, string>();
        SortedDictionary<int, List<string>> individualNotes = new SortedDictionary<int, List<string>>();
        foreach (KeyValuePair<string, string> kvp in data) {
            AddRecord(scores, SavedDataType.Score, kvp);
            AddRecord(dates, SavedDataType.Date, kvp);
            AddRecord(timeOfDays, SavedDataType.TimeOfDay, kvp);
            AddRecord(timesPlayed, SavedDataType.TimePlayed, kvp);
            AddRecord(playerQuits, SavedDataType.PlayerQuit, kvp);
            string noteKey = SavedDataType.NoteScore + "-";
            if (kvp.Key.StartsWith(noteKey)) {
                // Splitting NoteScore-3-<note> on dashes puts the play number at index 1 and the
                // note at index 2.
                string[] everything = kvp.Key.Split(new char[] { '-' });
                int recordNum = everything[1].ToInt(-1);
                string note = everything[2];
                string ratio = kvp.Value;
                string[] both = ratio.Split(new char[] { '/' });
                int correct = both[0].Trim().ToInt(0);
                int total = both[1].Trim().ToInt(0);
                // A ratio of 3/4 gives 75.00%.
                string statPerc = string.Format("{0:0.00}%", correct * 100f / (float)total);
                if (!individualNotes.ContainsKey(recordNum)) {
                    individualNotes[recordNum] = new List<string>();
                }
                individualNotes[recordNum].Add(note + "," + correct + "," + statPerc);
            }
        }
        foreach (KeyValuePair<int, string> kvp in scores) {
            int recordNum = kvp.Key;            
            int correct = int.Parse(kvp.Value);
            // Plays that scored zero are left out.
            if(correct == 0){
                continue;
            }
            string statPerc = string.Format("{0:0.00}%", correct * 100f / (float)perfectScore);
            string timeOfDay = string.Empty;
            // TryGetValue sets the string to null when the key is absent, and string.Format writes
            // null as empty text, so missing columns come out blank.
            timeOfDays.TryGetValue(recordNum, out timeOfDay);
            string duration = string.Empty;
            timesPlayed.TryGetValue(recordNum, out duration);
            string quit = string.Empty;
            playerQuits.TryGetValue(recordNum, out quit);
            string date = string.Empty;
            dates.TryGetValue(recordNum, out date);
            string notes = string.Empty;
            foreach (string noteStuff in individualNotes[recordNum]) {
                notes += noteStuff + ",";
            }
            // Commas in the title become spaces so they do not shift the columns.
            string songTitle = song.title.Replace(",", " ");
            string newText = string.Format("{0},{1},{2},{3},{4},{5},{6},{7}\n",
                                           songTitle, date, timeOfDay, statPerc, correct, duration, quit, notes);
            ret += newText;
        }
        ret += "\n";
        return ret;
    }
}
