/*
 * Shows the help pages under this object one at a time, and uses a PlayerPrefs flag so that it
 * opens by itself only the first time.
 */
using UnityEngine;
using System.Collections.Generic;

public class HelpUI : SingletonScript<HelpUI>
{

    public int currentPage;
    List<GameObject> pages;

    /// <summary>
    /// Treats every direct child as a page, in transform order, and hides each one.
    /// </summary>
    public void Setup()
    {
        pages = new List<GameObject>();
        foreach (Transform t in transform)
        {
            pages.Add(t.gameObject);
            t.gameObject.SetActive(false);
        }
    }

    public void ConsiderOpeningHelpOnLaunch()
    {
        // The key depends only on the object name, so two help objects with the same name share
        // one seen flag.
        string helpKey = "SawHelp" + gameObject.name;

        if (PlayerPrefs.GetInt(helpKey, 0) == 1)
        {
            Debug.Log("Have seen: " + helpKey);
            Close();
        }
        else
        {
            Debug.Log("Haven't seen: " + helpKey);
            OpenHelp();
            PlayerPrefs.SetInt(helpKey, 1);
        }
    }

    public void NextPage()
    {
        // Closes on a "next" press from the last page; for example, with 4 pages this happens at
        // index 3.
        if (pages.Count <= currentPage + 1)
        {
            Close();
            return;
        }

        ActivatePage(currentPage + 1);
    }

    public void PrevPage()
    {
        ActivatePage(Mathf.Max(0, currentPage - 1));
    }

    public void ActivatePage(int p)
    {
        gameObject.SetActive(true);
        currentPage = p;

        for (int i = 0; i < pages.Count; i++)
        {
            pages[i].SetActive(i == currentPage);
        }
    }

    /// <summary>
    /// Also sets InputManager.swallowInput when help closes.
    /// </summary>
    private void Close()
    {
        gameObject.SetActive(false);
        InputManager.swallowInput = true;
    }

    /// <summary>
    /// Activates the object before Setup, then rebuilds the page list and shows page 0.
    /// </summary>
    public void OpenHelp()
    {
        gameObject.SetActive(true);
        Setup();
        ActivatePage(0);
    }

    public bool isOpen()
    {
        // Reports whether the object itself is active, so any code that hides the object also
        // closes the help.
        return gameObject.activeSelf;
    }
}
