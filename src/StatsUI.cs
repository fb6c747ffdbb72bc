/*
 * Sets which stats-screen buttons are visible from build and persisted flags, and mails the full
 * play history of every song that is not hidden.
 */
using UnityEngine;
using UnityEngine.UI;


public class StatsUI : SingletonScript<StatsUI> {

    public Button achievementsButton;
    public Button mailButton;
    public Button sendReportButton;

    public void Start()
    {
        // Achievements are hidden on Android, in scholastic mode, and when subdued colors are
        // used.
        achievementsButton.gameObject.SetActive(!SingletonScript<BuildMode>.i.useSubduedColors && !SingletonScript<PersistManager>.i.scholasticMode && Application.platform != RuntimePlatform.Android );

        // Mail needs dordaTroResearchReports with scholastic mode off, while the send-report
        // button needs only dordaTroResearchReports.
        mailButton.gameObject.SetActive(!SingletonScript<PersistManager>.i.scholasticMode && SingletonScript<BuildMode>.i.dordaTroResearchReports);
        sendReportButton.gameObject.SetActive(SingletonScript<BuildMode>.i.dordaTroResearchReports);
    }

    public void ShowAchievements()
    {
        SingletonScript<GameCenterManager>.i.ShowAchievementsUI();
    }

    public void MailButton()
    {
        string str = "Full Play History:\n\n";
        str += "Song Title,Date,TimeOfDay,%,Score,Duration,Player Quit,Note,Times Played,Percentage\n\n";

		// Adds the history rows of each song that is not hidden under a single header row.
		foreach (SongParser.Song s in SingletonScript<SongList>.i.GetNonHiddenSongs())
        {
			str += s.songHistory.TableOneString();
        }

        Debug.Log(str);

        // With dordaTroResearchReports set, the composer opens with a fixed recipient; otherwise
        // the recipient is left empty.
        if (SingletonScript<BuildMode>.i.dordaTroResearchReports)
        {
            NativeCodeManager.showMailComposer("reports@research.example", "General Report", str, false);
            return;
        }

        NativeCodeManager.showMailComposer(string.Empty, "General Report", str, false);
    }


    public void PlayMenuTick()
    {
        SingletonScript<SoundEffectManager>.i.PlayMenuTick();
        InputManager.swallowInput = true;
    }
}
