/*
 * Base for games driven by microphone loudness. Each UpdateGame, unless the intro or a message box
 * is showing, makes sure the recorder runs and reads its average power. Off iPhone a sweep or the
 * mouse height is used instead. The reading is shifted and scaled by offset and multiplier, then
 * handed to SetDB and, shaped to -70..70, to SetPower, both empty here for subclasses to override.
 * EndRecording, also run from OnDisable, stops the recorder and clears the flag so the next update
 * starts it again.
 */
using UnityEngine;
using System;

public abstract class MicrophoneGame : BaseGame
{
	public Texture2D gameIcon;
	
	public float offset = 20.0f;
	public float multiplier = 1.0f;
	
	public bool useDebugSweep = false;
	
	public int NotesAwarded()
	{
		return this.lightedNotes;
	}	

	public override void EndGameSetup(EndGameUI eg) {
		eg.gameIcon = this.gameIcon;
	}
	
	public override void BeginFromStart() {
	}
	
	private bool microphoneEnabled = false;
	
	/// <summary>
	/// Runs once until EndRecording clears the flag, so after a stop (a disable, say) the next
	/// UpdateGame starts the recorder again.
	/// </summary>
	public void EnableMicrophone()
	{
		if( microphoneEnabled ) {
			return;
		}
		
		microphoneEnabled = true;
		
		// then, drop as many resources as possible before fussing with the mic
		Resources.UnloadUnusedAssets();
		GC.Collect();
		
		// turn on microphone and time it
		DateTime start = DateTime.Now;
		
		string filenameResult = AudioRecorderBinding.prepareToRecordFile( "unused.wav" );
		
		// strangely, I've been able to record while the mic is disabled on a regular basis...
		bool recordResult = AudioRecorderBinding.record();
		
		AudioRecorderBinding.enableMetering( true );
		
		double msTotal = (DateTime.Now - start).TotalMilliseconds;
		Debug.Log( "Microphone hardware init time = " + msTotal + " ms with: " +
		          filenameResult + " bool: " + recordResult);
		
		// A start that took over 3000 ms gets a second round of asset unloading and collection.
		if( msTotal > 3000 )
		{
			Resources.UnloadUnusedAssets();
			GC.Collect();
		}
	}
	
	public override void EndRecording ()
	{
		microphoneEnabled = false;
		AudioRecorderBinding.enableMetering(false);
		AudioRecorderBinding.stop(true);
	}
	
	public void OnDisable ()
	{
		EndRecording(); // this is redundant, but for safety
	}
	
	public virtual void SetPower(float power)
	{
		
	}
	
	public virtual void SetDB(float power)
	{
		
	}
	
	public override void OnGUI ()
	{
		base.OnGUI ();
		
		if( NativeCodeManager.DEBUG_MODE ) {
			// Debug-only sliders set offset within 0 to 40 and multiplier within 0.5 to 2 while
			// playing.
			this.offset = GUI.HorizontalSlider(new Rect(25,25,200,30), offset, 0, 40);
			GUI.Label( new Rect(230, 25, 400, 60), "offset "+offset);
			this.multiplier = GUI.HorizontalSlider(new Rect(25, 60, 200, 30), multiplier, 0.5f, 2.0f);
			GUI.Label( new Rect(230, 60, 400, 60), "multiplier "+multiplier);
			GUI.Label( new Rect(400, 580, 450, 150), "micLevelDirect: "+this.micLevelDirect);
			GUI.Label( new Rect(400, 620, 450, 150), "micLevelOffset: "+this.micLevelOffset);
		}
	}
	
	public void Calculation1(float f)
	{
		// Maps f of -120 to 0 and f of 0 to 1, bends that with a fourth root and a two-part ramp,
		// then scales to a SetPower value. Example: f = -60 gives 0.5, x ≈ 0.841, value ≈ 0.159,
		// past fadeout so (0.159 - 0.0832) / 0.9168 ≈ 0.083, then x ≈ 0.917 and power ≈ 58.4.
		f = (120.0f + f)/120.0f;
		float x = Mathf.Pow(1.0f - f, 0.25f);
		
		float fadeout = 0.104f;
		float extra = 5.0f;
		
		float value = 1.0f - x;
		
		// Values under fadeout are divided by extra; above it they are shifted by start and
		// stretched so that 1 still maps to 1.
		if (value < fadeout)
		{
			value /= extra;
		}
		else
		{
			float start = fadeout - fadeout / extra;
			value = (value - start) * (1 / (1 - start));
		}


		x = 1.0f - value;
		
		float power = (x - 0.5f) * 140.0f;
		
		this.SetPower(power);
		
	}
	
	float debugSweepLevel = 0.0f;
	
	float micLevelDirect;
	float micLevelOffset;
	
	public override void UpdateGame ()
	{
		if(this.isIntroPlaying() || MsgBox.i.isOn)
		{
			return;
		}
		
		EnableMicrophone();
		
		// Metering is requested every frame as well as when the recorder starts.
		AudioRecorderBinding.enableMetering(true);

		
		this.micLevelDirect = AudioRecorderBinding.getAveragePower();
		
		if(Application.platform != RuntimePlatform.IPhonePlayer)
		{
			
			if(this.useDebugSweep)
			{
				// The sweep climbs 0.3 per frame and wraps to -120 once above 0, so one pass takes
				// about 400 frames.
				debugSweepLevel = debugSweepLevel + 0.3f;
				if(debugSweepLevel > 0.0f)
				{
					debugSweepLevel = -120.0f;
				}
				micLevelDirect = debugSweepLevel;
			}
			else
			{
				// Mouse at the bottom of the screen gives 0, at the top -120.
				micLevelDirect = (Input.mousePosition.y / Screen.height) * (-120.0f);
			}
			
			
		}
				
		micLevelOffset = (micLevelDirect + this.offset) * this.multiplier;
		
		this.SetDB(micLevelOffset);
		
		// Trace with micLevelOffset -40: power 0.333, then (0.333 - 0.1) * 2.55 ≈ 0.595, to the
		// 0.45 power ≈ 0.79, end ≈ 41. Offsets at or above -12 give -70 and at or below about -59
		// give 70, so a lower level gives a larger value.
		float power = -1.0f * micLevelOffset / 120.0f;
		
		power = Mathf.Clamp01((power - 0.1f) * 2.55f);
		
		power = Mathf.Pow( power, 0.45f);
		
		float end = ((power - 0.5f) * 140.0f);
		
		this.SetPower(end);
	}
}
