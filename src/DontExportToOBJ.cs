/*
 * An empty MonoBehaviour with only a parameterless constructor and no fields or logic.
 */
using UnityEngine;

public class DontExportToOBJ : MonoBehaviour {
	public DontExportToOBJ(){}
}
