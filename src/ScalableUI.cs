/*
 * Scales immediate-mode GUI drawn in a fixed 1024×768 space to the screen, using the largest
 * uniform factor that fits both axes. ScaleGUIToCenter also centers the scaled area and keeps that
 * shift in offset, which LessonUI reads back. ScaleGUIUncentered pins the area to the top-left and
 * sets offset to zero.
 */
using UnityEngine;

public class ScalableUI : Script {
	public static float baseWidth = 1024;
	public static float baseHeight = 768;
    public static Vector3 offset;

    public static void ScaleGUIToCenter() {
		int physicalWidth = Screen.width, physicalHeight = Screen.height;
		
		float scale = Scale();
		// On 1920×1080 the scale is 1.40625, so the base area becomes 1440×1080 and offset is
		// (240, 0).
		offset = new Vector3((physicalWidth - baseWidth * scale) / 2, (physicalHeight - baseHeight * scale) / 2, 0);
		GUI.matrix = Matrix4x4.TRS(
			offset,
			Quaternion.identity,
			Vector3.one * scale
		);
	}
		
	public static float Scale() {
		int physicalWidth = Screen.width, physicalHeight = Screen.height; 
		// The smaller ratio wins, so the whole base area always fits; on 1920×1080 it is
		// min(1.875, 1.40625).
		return Mathf.Min((float)physicalWidth / baseWidth, (float)physicalHeight / baseHeight);
	}
	
	public static void ScaleGUIUncentered() {
		float scale = Scale();
		offset = Vector3.zero;
		GUI.matrix = Matrix4x4.TRS(
			offset,
			Quaternion.identity,
			Vector3.one * scale
		);
	}
}
