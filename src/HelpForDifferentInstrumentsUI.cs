/*
 * Shows paged help whose pages depend on the instrument: piano, guitar in note mode, guitar in
 * chord mode, or a general set. Each of these has one list for the game's help and one for the
 * settings help. ShowNormalHelp or ShowSettingsHelp selects the list and opens it at page 0, and
 * NextPage and PrevPage then move through it. ConsiderOpeningHelpOnLaunch uses a PlayerPrefs flag
 * so that each help set opens by itself only the first time.
 */
using UnityEngine;
using System.Collections.Generic;


public class HelpForDifferentInstrumentsUI : SingletonScript<HelpForDifferentInstrumentsUI>
{

    /// <summary>
    /// Index into pages of the one page that is active.
    /// </summary>
    public int currentPage;
    /// <summary>
    /// Points at either helpPages or settingPages, depending on which Show method ran last; it
    /// stays null until one of them has run.
    /// </summary>
    List<GameObject> pages;
    List<GameObject> settingPages;
    List<GameObject> helpPages;

    public GameObject[] normalPages;
    public GameObject[] pianoPages;
    public GameObject[] guitarPages;
    public GameObject[] guitarChordPages;

    public GameObject[] normalSettingPages;
    public GameObject[] pianoSettingPages;
    public GameObject[] guitarSettingPages;
    public GameObject[] guitarChordSettingPages;

    bool open = false;
    /// <summary>
    /// Reports the open flag, which only OpenHelp and Close change, not whether the object is
    /// active.
    /// </summary>
    public bool isOpen()
    {
        return open;
    }

    /// <summary>
    /// Rebuilds both lists from the arrays for the current instrument and hides every direct child,
    /// so only the page chosen next becomes visible.
    /// </summary>
    public void Setup()
    {
        Debug.Log("Setting up help");

        if (SingletonScript<BuildMode>.i.currentInstrument == BuildMode.Instrument.Piano)
        {
            helpPages = new List<GameObject>(pianoPages);
            settingPages = new List<GameObject>(pianoSettingPages);
        }
        else if (SingletonScript<BuildMode>.i.IsGuitar())
        {
            // Guitar in note mode uses the note pages, and any other guitar mode uses the chord
            // pages.
            if ( SingletonPAGGameScript.NoteMode() )
            {
                helpPages = new List<GameObject>(guitarPages);
                settingPages = new List<GameObject>(guitarSettingPages);
            }
            else
            {
                Debug.Log("Setting up guitar chord pages (tabs)");
                helpPages = new List<GameObject>(guitarChordPages);
                settingPages = new List<GameObject>(guitarChordSettingPages);
            }
        }
        else
        {
            helpPages = new List<GameObject>(normalPages);
            settingPages = new List<GameObject>(normalSettingPages);
        }




        foreach (Transform t in transform)
        {
            t.gameObject.SetActive(false);
        }
    }

    public void AlwaysOpen()
    {
        ShowNormalHelp();
    }

    /// <summary>
    /// Opens help only the first time for a given combination of object, instrument and help kind.
    /// </summary>
    public void ConsiderOpeningHelpOnLaunch(bool normalHelp)
    {
        string instString = string.Empty;
        if (SingletonScript<BuildMode>.i.currentInstrument == BuildMode.Instrument.Piano)
        {
            instString = "Piano";
        }
        else if (SingletonScript<BuildMode>.i.IsGuitar())
        {
            if (SingletonPAGGameScript.NoteMode())
            {
                instString = "Guitar";
            }
            else
            {
                instString = "GuitarChords";
            }
        }
        else
        {
            instString = "SingleNote";
        }

        // For example, an object named "Help" on guitar in chord mode with normalHelp true gives
        // the key "SawHelpHelpGuitarChordsEchoGame".
        string helpKey = "SawHelp" + gameObject.name + instString + (normalHelp ? "EchoGame" : "SettingsPage");

        if (PlayerPrefs.GetInt(helpKey, 0) == 1)
        {
            Close();
        }
        else
        {
            if (normalHelp)
            {
                ShowNormalHelp();
            }
            else
            {
                ShowSettingsHelp();
            }

            // The flag is set as soon as help is shown, so help closed early still counts as seen.
            PlayerPrefs.SetInt(helpKey, 1);
        }
    }

    public void ShowSettingsHelp()
    {
        gameObject.SetActive(true);
        Setup();
        pages = settingPages;
        OpenHelp();
    }

    public void ShowNormalHelp()
    {
        gameObject.SetActive(true);
        Setup();
        pages = helpPages;
        OpenHelp();
    }

    /// <summary>
    /// Closes help when moving past the last page; with 3 pages and currentPage 2, 3 &lt;= 3 and
    /// help closes.
    /// </summary>
    public void NextPage()
    {
        if (pages.Count <= currentPage + 1)
        {
            Close();
            return;
        }

        ActivatePage(currentPage + 1);
    }

    public void PrevPage()
    {
        // Clamps at 0, so pressing back on the first page stays on it.
        ActivatePage(Mathf.Max(0, currentPage - 1));
    }

    /// <summary>
    /// Requires pages to be set by a Show method first. It also re-activates the object without
    /// setting the open flag.
    /// </summary>
    public void ActivatePage(int p)
    {
        gameObject.SetActive(true);
        currentPage = p;

        for (int i = 0; i < pages.Count; i++)
        {
            pages[i].SetActive(i == currentPage);
        }
    }

    private void Close()
    {
        gameObject.SetActive(false);
        open = false;
    }

    private void OpenHelp()
    {
        open = true;
        ActivatePage(0);
    }


}
