/*
 * Breath-control minigame for blowing into a recorder. SetDB maps the microphone level in decibels
 * to a 0–1 meter value, the face and a second needle. Time spent inside a target decibel band
 * builds up a timer that rings a bell and lights notes once every bellTime. The game ends at full
 * score after three intervals, or at a partial score once enough time has been spent outside the
 * band.
 */
using UnityEngine;

public class GameVUMeter : MicrophoneGame {
	public GUISkin skin;
	public Transform needlePivot;
	public Transform needle2Pivot;
	public FaceController faceController;
	public float microphone = 0;
	
	private float rot;
	
	public Texture2D offTex;
	public Texture2D onTex;
	public Material changeOnOffMat;
	
	public bool bellAudioEnabled = false;

	public float bellTime = 1.0f;
	private float lastBellTime = 0;
	
	public float timer = 0;
	private float failTimer = 0;
	public bool canWinOrLose = false;
	

	public override void ShowHelpDialog() {
        string s = "Watch the Meter while you blow into your recorder, keep your breath coming out in one long stream.";
        SingletonDialog<MsgBox>.i.ShowOKMessage(s);
    }

	public void UpdateBell(){
		// Rings at most once per call. For example, with bellTime 1, timer 2.05 and lastBellTime
		// 1.02, the bell fires and lightID is (int)2.05 = 2.
		if(timer > bellTime + lastBellTime){
			if(bellAudioEnabled && SingletonScript<SoundEffectManager>.i.happyBellSound){
				AudioSourcex.PlayClip(SingletonScript<SoundEffectManager>.i.happyBellSound);
			}
			lastBellTime = timer;
			
			int lightID = (int)(timer / bellTime);
			LightNotes(lightID);
		}
	}

	public override void SetDB(float power){
		// Maps -120..0 dB to 0..1 before clamping; for example, -30 dB gives 90/120 = 0.75.
		float newPower = ((120 + power)/ 120.0f);
		
		newPower = Mathf.Clamp01(newPower);
		microphone = newPower;
		faceController.SetFace(newPower);
		
		// The on-target band is strictly between -35 dB and -13.2 dB; only frames inside it
		// advance timer.
		if(power < -13.2f && power > -35f){
			changeOnOffMat.mainTexture = onTex;
			
			// they just got it working:
			timer += Time.deltaTime;
			UpdateBell();
			
		}else{
			changeOnOffMat.mainTexture = offTex;
			
			// Misses count toward failing only after the player has held the band past the first
			// bell plus 0.2 s, so early wobbles cost nothing.
			if(timer > 0.2f + bellTime){
				failTimer += Time.deltaTime;
			}
		}
		
		if(needle2Pivot){
			// Scales decibels to degrees: -30 dB gives 30/120 × 140 = 35, and then 35 - 70 = -35
			// degrees.
			power = -1 * power / 120.0f * 140.0F;
			needle2Pivot.rotation = Quaternion.Euler(0, 0, power - 70);
		}
		
		if(canWinOrLose){
			// With bellTime 1, the full-score win fires once timer exceeds 3.5 s, just after the
			// third bell.
			if(timer > bellTime * 3 + 0.5f){
				WinGame(1, "MeterGameScore");
			}
		
			if(failTimer > 0.8f){
				// More than 0.8 s spent outside the band ends the game with NotesAwarded() divided
				// by 3 as the score.
				WinGame(NotesAwarded()/3f, "MeterGameScore");
			}
		}
		
	}

	public override void SetPower(float f){
		// Eases the needle 20% of the way toward f on each call instead of snapping to it.
		rot = Mathf.Lerp(rot, f, 0.2f);
		needlePivot.rotation = Quaternion.Euler(0, 0, rot);	
	}
	
	
	public override void DrawGUI (){
		GUI.skin = skin;
		ScalableUI.ScaleGUIToCenter();
		DrawHelpButton();
		
		if(
			GUI.Button(new Rect(716, 657, 280, 101), "Continue")
		){
			// Continue ends the game early with the same partial score used for a failure.
			WinGame(NotesAwarded()/3f, "MeterGameScore");
		}
		
		if(NativeCodeManager.DEBUG_MODE){
			GUI.Label(new Rect(400, 660, 450, 150), "Microphone normalized: " + microphone);
		}
	}
}
