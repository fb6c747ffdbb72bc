/*
 * Lists the alternate build-mode prefabs as instruments and switches the app to the chosen one.
 * Start ends lesson mode and creates one row from each prefab's BuildMode component. A press
 * clears the parse transpose, resets the song list and sets the new build mode. It then replaces
 * the current scene with either the song scroller or the opening scene, depending on the
 * dordaTroOpening flag read after the switch.
 */
using System.Linq;
using UnityEngine;

public class InstrumentSelectionScroller2 : ListViewScroller2<InstrumentItem2> {
    protected override void Start() {
        // Let's not remain in lesson mode, OK?
        LessonManager.EndLessonMode();

        dataItems = SingletonScript<PersistManager>.i.alternateBuildModePrefabs.Select(
            arg => new InstrumentItem2(arg.GetComponent<BuildMode>())).ToList();
        
        base.Start();
    }
    
    public override void ButtonPressed(ListScrollerData2 _item) {
        InstrumentItem2 i = _item as InstrumentItem2;
        
        Debug.Log("List Item '" + i.name + "' clicked.");
        
        // Reset this, so we don't apply our transpose to the next song's settings!
        SingletonScript<BuildMode>.i.UserSettingsTransposeOnParse = 0;
        
        SingletonScript<SongList>.i.ResetSongs();
        SingletonScript<PersistManager>.i.SetBuildMode(i.buildMode);
        // This flag is read after SetBuildMode, so it is checked on the BuildMode singleton as it
        // stands once the new mode is set.
        if (SingletonScript<BuildMode>.i.dordaTroOpening) {
            SingletonScript<LoadingManager>.i.ReplaceScene("SongScroller", true);
        }
        else {
            SingletonScript<LoadingManager>.i.ReplaceScene("PAG_Opening", true);
        }
    }
}


/// <summary>
/// Row data built from a BuildMode: the icon and name are copied from it, and the description is
/// derived from the name, so a name "Recorder" gives "Play on your Recorder!". It uses the
/// parameterless base constructor and sets the fields directly.
/// </summary>
public class InstrumentItem2 : ListScrollerData2 {
    public BuildMode buildMode;
    
    public InstrumentItem2(BuildMode b) {
        enabled = true;
        
        icon = b.instrumentSelectionIcon;
        
        name = b.displayName;
        
        description = "Play on your " + name + "!";
        buildMode = b;
    }
}
