using System.Globalization;
using UnityEngine;

public static class StringExtensions {

	/// <summary>
	/// The integer s holds, or defaultValue when it holds none.
	/// </summary>
	public static int ToInt(this string s, int defaultValue) {
		int value;
		if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) {
			return value;
		}
		return defaultValue;
	}
}
