/*
 * At start, enables the scholastic menu when PersistManager's scholasticMode is set, otherwise the
 * standalone one.
 */
using UnityEngine;

public class MenuUISelector : MonoBehaviour {
	
	public GameObject standaloneMenu;
	public GameObject scholasticMenu;

	// Use this for initialization
	void Start () {
		standaloneMenu.SetActive(!PersistManager.i.scholasticMode);
		scholasticMenu.SetActive(PersistManager.i.scholasticMode);
	}
}
