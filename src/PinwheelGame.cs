/*
 * Runs a pinwheel minigame from microphone level. SetDB turns each decibel reading into a 0–1
 * level that drives the face, spins and slows the pinwheel, and counts loud time in timer. Very
 * loud input shakes the pinwheel. When canWinOrLose is set and the player stops blowing, the game
 * ends with a score from timer, and the Continue button also ends it.
 */
using UnityEngine;

public class PinwheelGame : MicrophoneGame {
	public GUISkin skin;
	public Transform pinwheel;										   
	public FaceController faceController;										
	
	public float rotationRate;
	public float speedUpRate = 600f;
	public float lerpFactorSlowDown = .4f;
	public float microphone;
	
	float failTimer;
	public float bellTime = 1f;
	public bool canWinOrLose;
	public Transform shake;
	public float maxRotation = 4f;
	public float shakeSpeed =5;
	public float shakeDisplacement = 15;
	public bool bellEnabled;
	float lastBellTime;
	public float timer;
	public override bool showPoints{
		get{
			return false;
		}
	}
	public override void ShowHelpDialog ()
	{
		string msg = "The pinwheel turns while you blow into your recorder.";
		SingletonDialog<MsgBox>.i.ShowOKMessage(msg);
	}
	public void UpdateBell(){
		if(timer>bellTime+lastBellTime){
			if(SingletonScript<SoundEffectManager>.i.happyBellSound)
			SingletonScript<SoundEffectManager>.i.happyBellSound.PlayClip();
			lastBellTime = timer;
		}
	} 
	public override void SetPower (float f)
	{
		
	}
		
	public override void SetDB (float f)
	{


		float soundToBeginRotation = .82f;

		//set range from 0 to 1, clipping off the negatives.
		f = (120+f)/120f;
		microphone = Mathf.Clamp01(f);; 

		faceController.SetFace(microphone);
		if(microphone > soundToBeginRotation)
		{
			rotationRate += (Time.deltaTime*speedUpRate);
		}
		else
		{
			// The fixed factor removes 40% of the rate on each call, whatever the frame time.
			rotationRate = Mathf.Lerp(rotationRate, 0, lerpFactorSlowDown);
		}

		pinwheel.rotation = Quaternion.Euler(0,0, rotationRate*Time.deltaTime) * pinwheel.rotation;

		
		if(microphone> soundToBeginRotation)
		{
			timer+=Time.deltaTime;
			if(bellEnabled){
				UpdateBell();
			}
		// Timer is capped at 4.99 only while the level stays below 0.96.
		if(microphone < .96f){

					
		timer = Mathf.Clamp(timer, 0, 4.99f);
		}
		
		}
		else if(microphone <soundToBeginRotation && timer >.8f)
		{

			failTimer+=Time.deltaTime;
			if(!canWinOrLose){
						timer = 0;
						lastBellTime = 0;
					}
		


		} 

		if(canWinOrLose){
						if(failTimer>.2f){
							// Above 3.9 the game is won with 3, otherwise with (int)timer.
							if(timer > 3.9f){
								this.WinGame(3f, "PinwheelGameScore");
							}
			else this.WinGame((int)timer, "PinwheelGameScore");
								
			}
			}



		if(microphone> .96f)
		{

			float offset = (Perlin.NoiseNormalized(0, Time.time * shakeSpeed));
			// Centres the tilt: with displacement 15, offset 0.5 gives 0 degrees and offsets 0 or
			// 1 give -7.5 or 7.5.
			shake.localRotation = Quaternion.Euler(0,0,offset* shakeDisplacement- (shakeDisplacement/2));
		}
		
		else shake.localRotation = Quaternion.Euler(0,0,0);
	}

	
	public override void UpdateGame ()
	{
		base.UpdateGame ();
	}
	
	public override void DrawGUI ()
	{

	 
		GUI.skin = skin;
		ScalableUI.ScaleGUIToCenter();
		this.DrawHelpButton();
		if(NativeCodeManager.DEBUG_MODE)
		GUI.Label(new Rect(820, 128, 150, 150), "Debug Mic: "+microphone);
	
		
		if(GUI.Button(new Rect(716, 657, 280, 101), "Continue"))
		{

				// Timer 3.4 scores 2 here.
				if(canWinOrLose){
					this.WinGame((int)timer-1, "PinwheelGameScore");
				}else{
						this.WinGame(3,"PinwheelGameScore");
				}


		}
	}
}
