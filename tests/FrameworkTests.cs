using System.Linq;
using UnityEngine;
using Xunit;

public class FrameworkTests {
	[Fact]
	public void MessageBoxShowsTextAndClosesOnOk() {
		var run = new Run().Until(0.1f);
		MsgBox.i.ShowOKMessage("Hello there");
		run.Until(1);
		Assert.Contains(Gui.Controls, c => c.kind == "Label" && c.text == "Hello there");
		Assert.Contains(Gui.Controls, c => c.kind == "Button" && c.text == "OK");
		run.host.PressAt("OK", 1);
		run.Until(2);
		Assert.False(MsgBox.i.isOn);
		Assert.DoesNotContain(Gui.Controls, c => c.text == "Hello there");
	}

	[Fact]
	public void TouchableButtonFiresOnATapInsideItsBoxOnly() {
		var run = new Run().Until(0.1f);
		TouchableButton button = null;
		Engine.Build(() => {
			var camera = new GameObject("Camera").AddComponent<Camera>();
			camera.tag = "MainCamera";
			camera.orthographicSize = Screen.height / 2f;
			camera.transform.position = new Vector3(0, 0, -10);
			button = new GameObject("Button").AddComponent<TouchableButton>();
			button.transform.position = new Vector3(100, 50, 0);
			button.w = button.h = 40;
		});
		int fired = 0;
		button.clickAction = () => fired++;
		// World (100, 50) is 100 px right of and 50 px above the screen's centre (512, 384).
		run.host.TapAt(new Vector2(612, 334), 0.3f);
		run.Until(0.6f);
		Assert.Equal(1, fired);
		run.host.TapAt(new Vector2(612 + 30, 334), 0.7f);
		run.Until(1);
		Assert.Equal(1, fired);
	}
}
