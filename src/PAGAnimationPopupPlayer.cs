using UnityEngine;

public class PAGAnimationPopupPlayer : SingletonScript<PAGAnimationPopupPlayer>
{
	public AudioClip[] scorePopupAudio;
	public AnimationClip[] scorePopupAnimation;
	private AudioClip playAudio;
	private AnimationClip playAnimation;
	public Animation animatedGuy;
	public AudioSource audioSource;

	//Evaluate animations to avoid NaN bugs
	//
	void SampleAnimations ()
	{
		// Samples the current clip once at full weight, then disables the state again so it only
		// runs when Play starts it.
		AnimationState state = animatedGuy[animatedGuy.clip.name];
		state.enabled = true;
		state.weight = 1;
		animatedGuy.Sample();
		state.enabled = false;
	}

	/// <summary>
	/// Index must be valid for both scorePopupAnimation and scorePopupAudio, since the same index
	/// reads both arrays.
	/// </summary>
	public void InitAndPlay(int index)
	{
		//-1 is an invalid index, used to indicate popups will not have animations & sounds
		if(index < 0)
		{
			animatedGuy.gameObject.SetActive(false);
			return;
		}

		//Fetch animations, add and setup
		//
		playAnimation		=	scorePopupAnimation[index];
		playAudio			=	scorePopupAudio[index];

		//Hold the last pose at the end of the animation instead of snapping back.
		animatedGuy.wrapMode = WrapMode.ClampForever;
		// Registering the clip under its own name lets SampleAnimations and Update look the state
		// up by clip.name.
		animatedGuy.AddClip(playAnimation, playAnimation.name);
		animatedGuy.clip = playAnimation;

		//Set sound clip and playback settings
		audioSource.clip = playAudio;
		audioSource.bypassEffects = true;
		audioSource.playOnAwake = false;

		SampleAnimations();

		// Delays start by 0.2 seconds after the pose has been sampled; the method name must match
		// Play exactly.
		Invoke("Play", 0.2f);
	}

	public void Play()
	{
		//Play stuffs
		audioSource.Play();
		animatedGuy.Play();
	}
	
	public void Update () 
	{
		if (animatedGuy.clip == null)
			return;
			
		// normalizedTime keeps growing past 1 under ClampForever, so 1 or more means the clip has
		// ended.
		AnimationState state = animatedGuy[animatedGuy.clip.name];
		var normTime = state.normalizedTime;
		
		if(normTime >= 1)
		{

		}
	}
}
