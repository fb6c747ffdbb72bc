/*
 * Puts one of the bodies textures on every material in bodyMaterials. On Start it restores the
 * index saved in PlayerPrefs, and each tap on the guitar icon saves and applies the next index.
 * The icon is drawn only when showGUI is set and the main menu is at least 90% open; below that,
 * OnGUI sets the input manager's swallow flag instead. Disabling the component puts texture 0
 * back.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuitarTextureChanger : SingletonScript<GuitarTextureChanger>
{
    [HideInInspector]
    public int index;
    public List<Material> bodyMaterials;
    public List<Texture2D> bodies = new List<Texture2D>();

    public Texture2D iconGuitar;

    public GUISkin skin;
    public float guitarX, guitarY, guitarHeight;

    public bool showGUI;

    public void Start() {
        int reuseTextureIndex = PlayerPrefs.GetInt("GuitarTextureIndex", 0);
        ChangeMaterial(reuseTextureIndex);
    }

    public void ChangeMaterial(int newIndex) {
        this.index = newIndex;
        Texture2D newTexture = bodies[index];

        foreach (Material m in bodyMaterials) {
            m.mainTexture = newTexture;
        }
    }

    public void OnDisable() {
        Debug.Log("Resetting guitar texture");
        ChangeMaterial(0);
    }

    public void CycleTextures() {
        // Wraps to 0 after the last texture, so with 3 bodies, index 2 goes to 0.
        int nextIndex = (index + 1) % bodies.Count;
        PlayerPrefs.SetInt("GuitarTextureIndex", nextIndex);
        ChangeMaterial(nextIndex);
    }

    public void OnGUI() {
        if (SingletonScript<MainMenuManager>.i.MenuOpenAmount() < .9f) {
            InputManager.swallowInput = true;
            return;
        }
        
        if (showGUI) {
            GUI.skin = skin;
            ScalableUI.ScaleGUIToCenter();

            // Keeps the icon's aspect ratio: a 200 by 100 icon drawn at height 80 is 160 wide.
            float guitarWidth = ((float)iconGuitar.width / iconGuitar.height) * guitarHeight;

            if (GUI.Button(new Rect(guitarX, guitarY, guitarWidth, guitarHeight), iconGuitar, "InvisibleButton")) {
                CycleTextures();
            }
        }
    }
}
