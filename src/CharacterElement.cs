using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One part of the avatar (a face, hairstyle, shirt, ...) for one category, with its material's
/// colour channels. Elements sold in the store can be worn once bought.
/// </summary>
[Serializable]
public class CharacterElement {
	public string name;
	public string bundleName;
	public string category;
	// "male", "female", or "any".
	public string gender;
	public bool soldInStore;
	public List<string> colorProperties = new List<string>();
	public List<Color> defaultColors = new List<Color>();
	// Shared by every avatar wearing the element, so a colour change shows at once.
	public Material material;

	public bool hasMaterial() {
		return material != null;
	}

	public Color GetColorFor(string property) {
		return hasMaterial() ? material.GetColor(property) : Color.white;
	}

	public void SetColorFor(string property, Color color) {
		if (hasMaterial()) {
			material.SetColor(property, color);
		}
	}

	public bool MatchesGenderRestriction() {
		return gender == "any" || gender == (NativeCodeManager.i.isMale ? "male" : "female");
	}

	public bool Owned() {
		return !soldInStore || SongList.IsPurchased(name);
	}
}
