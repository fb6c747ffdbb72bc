/*
 * On Start, lets the assigned HelpUI, if any, decide whether to open help at launch.
 */
using UnityEngine;

public class HelpActivator : SingletonScript<HelpActivator>
{
    public HelpUI helpUI;

    void Start()
    {
        if (helpUI) {
            helpUI.ConsiderOpeningHelpOnLaunch();
        }
    }
}
