/*
 * Singleton modal dialog showing a text and up to three buttons. Setup fills parallel lists of
 * button texts and actions. DoWindow draws the text and a centered row of buttons. A click sets
 * InputManager.swallowInput, runs that button's action, plays a menu tick and deactivates the
 * dialog. The activate and deactivate updates drive scale, vertical offset and alpha from
 * inFactor.
 */
using UnityEngine;
using System.Collections.Generic;

public class MsgBox : SingletonDialog<MsgBox> {
	
	public delegate void ButtonAction();

	/// <summary>
	/// Hides an inherited ShowOKMessage with a one-button dialog whose action deactivates it, and
	/// swallows the current input before activating.
	/// </summary>
	public new void ShowOKMessage(string desc){

		MsgBox.i.Setup (desc, "OK", () => {
			MsgBox.i.Deactivate();
		});
		InputManager.swallowInput = true;
		Activate ();
	}

	/// <summary>
	/// Replaces both lists on each call. A button is added only when its text is non-null, so
	/// skipping button 2 shifts button 3 into the second slot. Texts and actions stay
	/// index-aligned.
	/// </summary>
	public void Setup(string desc, string button1text, ButtonAction b1, string button2text = null, ButtonAction b2 = null, string button3text = null, ButtonAction b3 = null){
		text = desc;
		
		ButtonTexts = new List<string>();
		ButtonActions = new List<ButtonAction>();
		
		if (button1text != null) {
			ButtonTexts.Add(button1text);
			ButtonActions.Add(b1);
		}
		
		if (button2text != null) {
			ButtonTexts.Add(button2text);
			ButtonActions.Add(b2);
		}
		
		if (button3text != null) {
			ButtonTexts.Add(button3text);
			ButtonActions.Add(b3);
		}
	}
	
	public int width = 680;
	public int height = 180;
	
	public string text;
	public List<string> ButtonTexts = new List<string>();
	public List<ButtonAction> ButtonActions = new List<ButtonAction>();

	public bool leftAlign;
	
	protected override void OnStart(){
		// Centers the window within the ScalableUI base resolution.
		float x = (ScalableUI.baseWidth - width) / 2f;
		float y = (ScalableUI.baseHeight - height) / 2f;
		windowRect = new Rect(x, y, width, height);
		activateDuration = 0.85f;
		deactivateDuration = 0.35f;
	}
	
	protected override void DoWindow(int id){
		float labelWidth = width - 40;
		float left = 20;
		
		float buttonHeight = 40;
		float buttonWidth = 160;

		GUI.skin = skin;

		GUI.Label(new Rect(left, 30, labelWidth, 70), text, leftAlign ? "Font35Left" : "Font35");
		
		// With the default height 180, buttons sit at y = 180 - 40 - 30 = 110.
		float top = height - buttonHeight - 30;
		int buttonCount = ButtonTexts.Count;

		float spacing = buttonWidth + 5;

		// Centers the row using a 165-pixel stride per button. For two buttons, (680 - 330) / 2 =
		// 175, so buttons start at 175 and 340.
		float leftOffset = (width - buttonCount * spacing) / 2;
		
		for (int i = 0; i < buttonCount; i++) {
			string txt = ButtonTexts[i];
			if(GUI.Button(new Rect(leftOffset + spacing * i, top, buttonWidth, buttonHeight), txt)){
				InputManager.swallowInput = true;
				ButtonActions[i]();
				SoundEffectManager.i.PlayMenuTick();
				Deactivate();
			}
		}
	}
	
	protected override void OnActivated () {}
	
	protected override void OnActivateUpdate(){
		// Scale eases between 1.2 and 1, and offset between -300 and 0, as inFactor changes, with
		// the dialog fully opaque.
		guiScale = Vector3.one * Mathfx.Hermite(1.2f, 1f, inFactor);
		guiPosition = Vector3.up * Mathfx.Hermite(-300, 0f, inFactor);
		guiAlpha = 1;
	}
	
	protected override void OnDeactivateUpdate(){
		// Uses 1 - inFactor so scale goes from 1 toward 0.7 and offset toward 200, while alpha
		// follows inFactor.
		guiScale = Vector3.one * Mathfx.Hermite(1f, 0.7f, 1 - inFactor);
		guiPosition = new Vector3(0, Mathfx.Hermite(0, 200f, 1 - inFactor));
		guiAlpha = inFactor;
	}
}
