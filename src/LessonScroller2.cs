/*
 * Shows the lesson list and opens the chosen lesson's segment list. Start builds two rows. Lesson
 * 1 is always enabled; lesson 2 is enabled only when NativeCodeManager reports the lesson content
 * as purchased, and while locked it shows its store prompt instead of its description. Pressing a
 * locked row plays the deny sound and pushes the store scene. Pressing an unlocked row stores its
 * lesson number on LoadingManager, then pushes its next scene.
 */
using System.Collections.Generic;
using UnityEngine;

public class LessonScroller2 : ListViewScroller2<LessonItem2> {
    public Texture2D _icon;
    
	protected override void Start () {
		List<LessonItem2> items = new List<LessonItem2> ();

		// Lesson 1 carries lesson number 0 and lesson 2 carries 2; these are the same values
		// LessonUI derives from the L00 and L02 scene names.
		items.Add(new LessonItem2(
			true,
			_icon,
			"Lesson 1 - Getting Started!", 
            "Learn the basics of the recorder starting with the 3 first notes B, A and G. Includes 3 games and 2 songs.", 
			null,
			"SegmentScroller", 0));

	    items.Add(new LessonItem2(
	        SingletonScript<NativeCodeManager>.i.purchaseLessonContent,
	        _icon,
	        "Lesson 2 - Your next 5 notes!!",
	        "We will introduce the right hand notes, completing the C scale.",
	        "Unlock lesson 2 in the store!",
	        "SegmentScroller", 2));
		// The rows are built when dataItems is assigned, so the list is complete first.
		dataItems = items;
		
		base.Start ();
	}
	
	public override void ButtonPressed(ListScrollerData2 _item) {
		LessonItem2 item = _item as LessonItem2;
		if (!item.enabled) {
			// The deny clip is played only if one is assigned, so a missing clip still lets the
			// store open.
			if (SingletonScript<SoundEffectManager>.i.menuDeny != null) SingletonScript<SoundEffectManager>.i.menuDeny.PlayClip ();

			SingletonScript<LoadingManager>.i.PushScene("StoreLessons");
			
			return;
		}
		
		SingletonScript<SoundEffectManager>.i.PlayMenuTick();
		
		Debug.Log ("List Item '"+item.name+"' clicked.");
		
		// The lesson number goes onto LoadingManager before PushScene, the same order LessonUI
		// uses when it returns to SegmentScroller.
		SingletonScript<LoadingManager>.i.nextLessonNumber = item.lessonNumber;
		SingletonScript<LoadingManager>.i.PushScene(item.next);
	}
}

public class LessonItem2 : ListScrollerData2 {
	public string next;
	public int lessonNumber;
	/// <summary>
	/// The displayed text is chosen once, at construction: enabled rows get description and locked
	/// rows get lockedDescription. This is why lesson 1, built enabled, can pass null as its locked
	/// text.
	/// </summary>
	public LessonItem2(bool enabled, Texture2D icon, string name, string description, string lockedDescription, string nextScene, int lesson) : base(enabled, icon, name, enabled ? description : lockedDescription) {
		next = nextScene;
		lessonNumber = lesson;
	}
}
