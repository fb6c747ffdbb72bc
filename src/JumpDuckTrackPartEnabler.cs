/*
 * At start, each listed object is activated at random with chance enableChance; 0.2 gives about
 * one in five.
 */
using UnityEngine;
using System.Collections.Generic;

public class JumpDuckTrackPartEnabler : MonoBehaviour {

  public List<GameObject> enablables;
  public float enableChance =.2f;

	// Use this for initialization
	private void Start () {
    foreach(var i in enablables) {
      i.SetActive(UnityEngine.Random.value < enableChance);
    }
	}
}
