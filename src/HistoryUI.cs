/*
 * Shows the play history of one song, taken from the "ShowHistoryFor" context with the chromatic
 * scale as fallback. It lets the player replay the song, open its stats, or mail the history as
 * comma-separated text.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class HistoryUI : SingletonScript<HistoryUI> {

    public Button mailButton;
    public SongParser.Song currentSong;


    public void Start()
    {
        SingletonScript<LoadingManager>.i.GetContext("ShowHistoryFor", delegate(object v)
            {
                currentSong = (SongParser.Song)v;
            });

        if ( currentSong == null )
        {
            currentSong = SingletonScript<SongList>.i.GetSong("ChromaticScale");
        }


        // The mail button is hidden when only public-domain songs are shown or scholastic mode is
        // on.
        mailButton.gameObject.SetActive(!SingletonScript<BuildMode>.i.showOnlyPublicDomainSongs && !SingletonScript<PersistManager>.i.scholasticMode );
    }

    public void Stats()
    {
        Dictionary<string, object> ctx = new Dictionary<string, object>();
        // Passes the song's filename as "FocusOnSong" for the stats scene.
        ctx.Add("FocusOnSong", currentSong.filename);
        SingletonScript<LoadingManager>.i.ReplaceScene("StatsScene", ctx, false);
    }

    public void Play()
    {
        Dictionary<string, object> ctx = new Dictionary<string, object>();
        ctx.Add("SongFilename", currentSong.filename);
        // Songs with tabs open the guitar tab scene, and all others open the echo game scene.
        SingletonScript<LoadingManager>.i.ReplaceScene( currentSong.HasTabs() ? "GuitarTabPAG" : "EchoGameScene", ctx, false);
    }

    public void MailButton()
    {
        string str = CreateSummaryText();
        Debug.Log(str);

        NativeCodeManager.showMailComposer(string.Empty, "Song Report", str, false);
    }


    /// <summary>
    /// Puts a header row of column names above the rows returned by TableOneString.
    /// </summary>
    public string CreateSummaryText()
    {
        string str = "Song History:\n\n";
        str += "Song Title,Date,TimeOfDay,%,Score,Duration,Player Quit,Note,Times Played,Percentage\n\n";
        str += currentSong.songHistory.TableOneString();
        return str;
    }

    public void PlayMenuTick()
    {
        SingletonScript<SoundEffectManager>.i.PlayMenuTick();
        InputManager.swallowInput = true;
    }
}
