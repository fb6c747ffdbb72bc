using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The note samples NotePlayer plays, named "_NNN_T": NNN the sounding note number and T the
/// length bucket, 1 to 4. The recordings are not in the project, so each is a blank clip of the
/// right name and length, made for every note from lowestNote to highestNote.
/// </summary>
public class NoteWriterSamples : SingletonScript<NoteWriterSamples> {
	// Seconds of the samples in each length bucket, the lengths NotePlayer compares notes with.
	static readonly float[] SAMPLE_LENGTHS = { 0.25f, 0.5f, 1f, 1.5f };
	const int SAMPLE_RATE = 11025;

	public int lowestNote = 24;
	public int highestNote = 108;
	AudioClip[] samples;

	public AudioClip[] GetSamples() {
		if (samples == null) {
			List<AudioClip> clips = new List<AudioClip>();
			for (int note = lowestNote; note <= highestNote; note++) {
				for (int ticks = 1; ticks <= SAMPLE_LENGTHS.Length; ticks++) {
					string clipName = string.Format("_{0,3:D3}_{1,1:D1}", note, ticks);
					clips.Add(AudioClip.Create(clipName, (int)(SAMPLE_LENGTHS[ticks - 1] * SAMPLE_RATE), 1, SAMPLE_RATE, false));
				}
			}
			samples = clips.ToArray();
		}
		return samples;
	}
}
