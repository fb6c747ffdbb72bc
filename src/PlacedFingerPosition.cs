/*
 * Plain data holder for a finger, its position number, the string object it is placed on and a
 * multiple flag.
 */
using UnityEngine;

public class PlacedFingerPosition : Script 
{
	public string finger;
	public int fingerPosition;
	public GameObject placedOnStringObject;
	public bool makesMultiple;
}
