// Stand-in for the iOS StoreKit plugin: it answers as a device that bought nothing.
using System.Collections.Generic;

public static class StoreKitBinding {

	public static List<StoreKitTransaction> getAllSavedTransactions() {
		UnityEngine.Debug.Log("StoreKit: getAllSavedTransactions (none saved)");
		return new List<StoreKitTransaction>();
	}
}
