/*
 * Plays an intro animation with its audio, then keeps the character on an idle clip. Start poses
 * the first frame and schedules Play 0.2 seconds later. Update swaps to the idle clip once the
 * current clip reaches its end.
 */
using UnityEngine;

public class IntroAnimationPlayer : SingletonScript<IntroAnimationPlayer> {

    public AudioClip intro;
    public AnimationClip introClip;
    public AnimationClip idleClip;
    public Animation animatedGuy;
    public AudioSource audioSource;

    private void SampleAnimations()
    {
        AnimationState state = animatedGuy[animatedGuy.clip.name];
        state.enabled = true;
        state.weight = 1.0F;
        animatedGuy.Sample();
        state.enabled = false;
    }

    public void Start() {
        // ClampForever lets normalizedTime reach 1 and hold there instead of wrapping, and that
        // value is what Update tests for.
        animatedGuy.wrapMode = WrapMode.ClampForever;
        animatedGuy.clip = introClip;

        audioSource.clip = intro;
        audioSource.bypassEffects = true;
        audioSource.playOnAwake = false;

        SampleAnimations();//Prevent first frame flicker
        Invoke("Play", .2f);
    }

    public void Play() {
        audioSource.Play();
        animatedGuy.Play();
    }

    public void Update() {
        float normalizedTime = animatedGuy[animatedGuy.clip.name].normalizedTime;
        if (normalizedTime >= 1) {
            animatedGuy[animatedGuy.clip.name].normalizedTime = 0;
            // The idle clip also clamps at its end, so this same check restarts it each time and
            // keeps it looping.
            animatedGuy.clip = idleClip;
            animatedGuy.Play(PlayMode.StopSameLayer);
        }
    }
}
