// Stand-in for the Flurry analytics native plugin: each call prints the event it would send.
using System.Collections.Generic;

public static class FlurryAnalytics {

	public static void logEvent(string eventName, bool isTimed = false) {
		UnityEngine.Debug.Log("Flurry: logEvent " + eventName + (isTimed ? " (timed)" : string.Empty));
	}

	public static void logEventWithParameters(string eventName, Dictionary<string, string> parameters, bool isTimed) {
		List<string> entries = new List<string>();
		foreach (KeyValuePair<string, string> entry in parameters) {
			entries.Add(entry.Key + "=" + entry.Value);
		}
		UnityEngine.Debug.Log("Flurry: logEvent " + eventName + " {" + string.Join(", ", entries.ToArray()) + "}" + (isTimed ? " (timed)" : string.Empty));
	}

	public static void endTimedEvent(string eventName) {
		UnityEngine.Debug.Log("Flurry: endTimedEvent " + eventName);
	}
}
