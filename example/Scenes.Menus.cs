using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The browsing screens: the lists of lessons, segments, games, instruments and songs, the FAQ page
/// and the full-screen ad.
/// </summary>
public static partial class Scenes {
	static partial void RegisterMenus() {
		Engine.SceneBuilders["LessonScroller"] = () => ListScene<LessonScroller2, LessonItem2>("Lessons", out _)._icon = Art("LessonIcon");
		Engine.SceneBuilders["SegmentScroller"] = SegmentScroller;
		Engine.SceneBuilders["GameScrollerGuitar"] = GameScroller;
		Engine.SceneBuilders["GameScrollerRecorder"] = GameScroller;
		Engine.SceneBuilders["InstrumentSelectionScroller"] = () => ListScene<InstrumentSelectionScroller2, InstrumentItem2>("Choose your instrument", out _);
		Engine.SceneBuilders["SongScroller"] = SongScroller;
		Engine.SceneBuilders["FAQ"] = Faq;
		Engine.SceneBuilders["StoreLessons"] = StoreLessons;
		Engine.SceneBuilders["SpecialFullScreenAd"] = () => {
			MainCamera(new Vector3(0, 0, -10));
			Make<SpecialFullScreenAd>("SpecialFullScreenAd").advert = Art("SpecialAdvert", 1024, 768);
		};
	}

	/// <summary>
	/// A stand-in for the store, a billing service that is not rebuilt here: it sells nothing and sets no
	/// purchase; Back goes back to where the player was.
	/// </summary>
	static void StoreLessons() {
		MainCamera(new Vector3(0, 0, -10));
		RectTransform canvas = Canvas();
		Ui<Text>("Title", canvas).text = "Store";
		Ui<Text>("Message", canvas).text = "The store is not part of this build: nothing can be bought here.";
		UiButton("Back", canvas, "Back", () => LoadingManager.i.PopScene());
	}

	static void SongScroller() {
		SongScroller2 list = ListScene<SongScroller2, SongScroller2.SongItem2>("Songs", out _);
		list.songIcon = Art("IconSong");
		list.riffIcon = Art("IconRiff");
		list.packIcon = Art("IconSongPack");
	}

	static void SegmentScroller() {
		SegmentScroller2 list = ListScene<SegmentScroller2, SegmentItem2>("Lesson", out Text title);
		list.title = title;
		list.defaultIcon = Art("SegmentIcon");
		list.extraIcons = new Texture2D[12];
		for (int i = 0; i < list.extraIcons.Length; i++) list.extraIcons[i] = Art("SegmentIcon" + i);
	}

	static void GameScroller() {
		GameScroller2 list = ListScene<GameScroller2, GameItem2>("Games", out _);
		list.iconPuzzle = Art("IconPuzzle");
		list.iconVU = Art("IconVU");
		list.iconPinwheel = Art("IconPinwheel");
		list.iconCupGame = Art("IconCupGame");
		list.iconChord1 = Art("IconChord1");
		list.iconChord2 = Art("IconChord2");
		list.iconChord3 = Art("IconChord3");
		list.iconTuning = Art("IconTuning");
		list.iconSoundCheck = Art("IconSoundCheck");
	}

	static T Ui<T>(string name, Transform parent) where T : Component {
		return Make(name, parent, typeof(RectTransform)).AddComponent<T>();
	}

	/// <summary>
	/// The list screen the scrollers share: a canvas with a heading and Back, and a scroll view whose
	/// content takes the rows the scroller makes from the row template.
	/// </summary>
	static S ListScene<S, I>(string heading, out Text title) where S : ListViewScroller2<I> where I : ListScrollerData2 {
		MainCamera(new Vector3(0, 0, -10));
		RectTransform canvas = Canvas();
		S list = canvas.gameObject.AddComponent<S>();
		title = Ui<Text>("Title", canvas);
		title.text = heading;
		list.backButton = UiButton("Back", canvas, "Back", list.Back);
		var view = (RectTransform)Make("ScrollView", canvas, typeof(RectTransform)).transform;
		view.sizeDelta = new Vector2(Screen.width, 600);
		view.anchoredPosition = new Vector2(0, -60);
		var scroll = view.gameObject.AddComponent<ScrollRect>();
		scroll.horizontal = false;
		var content = (RectTransform)Make("Content", view, typeof(RectTransform)).transform;
		content.anchorMin = new Vector2(0, 1);
		content.anchorMax = content.pivot = Vector2.one;
		content.sizeDelta = Vector2.zero;
		scroll.content = list._scrollContent = content;
		list._template = RowTemplate();
		return list;
	}

	/// <summary>
	/// The row prefab, hung from its top edge: its body (a button that selects the row) with the
	/// icon, title and description, and the Go button that the open row shows.
	/// </summary>
	static ListScrollerController2 RowTemplate() {
		GameObject row = Engine.Prefab(() => {
			GameObject go = Make("Row", null, typeof(RectTransform), typeof(Image), typeof(Button));
			var rt = (RectTransform)go.transform;
			rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 1);
			var c = go.AddComponent<ListScrollerController2>();
			c._panel = go.GetComponent<Image>();
			c._icon = Ui<Image>("Icon", go.transform);
			c._title = Ui<Text>("Title", go.transform);
			c._description = Ui<Text>("Description", go.transform);
			c._button = Make("Go", go.transform, typeof(RectTransform), typeof(Image)).AddComponent<Button>();
			Ui<Text>("Go Text", c._button.transform).text = "Go";
			c._selected = SpriteArt("RowSelected");
			c._unselected = SpriteArt("RowUnselected");
			return go;
		});
		return row.GetComponent<ListScrollerController2>();
	}

	/// <summary>
	/// The FAQ page: its text under the scroll content that follows the page's drag, the version,
	/// the buttons, and the support button that shows at the bottom of the page. The scroll limit is
	/// in world units: the page is 6 units longer than the screen.
	/// </summary>
	static void Faq() {
		MainCamera(new Vector3(0, 0, -10));
		var scroller = Make<FullPageScrollManager>("PageScroller");
		scroller.scrollX = false;
		scroller.scrollY = true;
		scroller.clampMax = new Vector2(0, 6);
		var page = Make<FAQPageManager>("FAQPageManager");
		page.scrollContent = Make("Page").transform;
		page.versionTextMesh = Make<TextMesh>("Version", page.scrollContent);
		Make<TextMesh>("Questions", page.scrollContent).text = "Frequently Asked Questions";
		RectTransform canvas = Canvas();
		FAQUI ui = canvas.gameObject.AddComponent<FAQUI>();
		UiButton("TutorialVideo", canvas, "Tutorial Video", ui.PlayMenuTick).onClick.AddListener(ui.TutorialVideo);
		UiButton("ContactUs", canvas, "Contact Us", ui.PlayMenuTick).onClick.AddListener(ui.ContactUs);
		UiButton("Back", canvas, "Back", ui.PlayMenuTick).onClick.AddListener(ui.Back);
		ui.debugButton = UiButton("SupportButton", canvas, null, ui.ShowDebugDialog);
	}

	/// <summary>
	/// The play-along app's top menu, which lives across scenes: a panel, open at its scroll amount,
	/// whose buttons tick and then do what they name, and the debug group that the cheat-mode button
	/// shows.
	/// </summary>
	static void TopDownMenu(Transform root) {
		GameObject canvas = Make("TopDownMenuCanvas", root, typeof(RectTransform), typeof(Canvas));
		((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
		var rt = (RectTransform)Make("TopDownMenu", canvas.transform, typeof(RectTransform), typeof(CanvasGroup)).transform;
		rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0);
		rt.pivot = new Vector2(0.5f, 1);
		rt.sizeDelta = new Vector2(Screen.width, 150);
		TopDownMenuUI menu = rt.gameObject.AddComponent<TopDownMenuUI>();
		Func<string, string, UnityEngine.Events.UnityAction, Transform, Button> button = (name, label, action, parent) => {
			Button b = UiButton(name, parent, label, menu.PlayMenuTick);
			b.onClick.AddListener(action);
			return b;
		};
		UiButton("Menu", rt, "Menu", menu.MenuToggle);
		menu.instrumentChangeButton = button("Instruments", null, menu.InstrumentSelectionScroller, rt);
		button("Songs", "Songs", menu.Songs, rt);
		button("Stats", "Stats", menu.Stats, rt);
		menu.tunerButton = button("Tuner", "Tuner", menu.Tuner, rt);
		button("FAQ", "FAQ", menu.FAQ, rt);
		menu.gameCenterButton = button("GameCenter", null, menu.GameCenterLeaderboard, rt);
		menu.facebookButton = button("Facebook", null, menu.Facebook, rt);
		menu.twitterButton = button("Twitter", null, menu.Twitter, rt);
		button("MoreApps", "More Apps", menu.MoreApps, rt);
		menu.noteRacerButton = button("NoteRacer", null, menu.NoteRacerButton, rt);
		menu.debugGroup = Make("Debug", rt, typeof(RectTransform)).AddComponent<CanvasGroup>();
		menu.cheatButtonText = button("Cheat", "", menu.ToggleCheat, menu.debugGroup.transform).GetComponentInChildren<Text>();
		menu.debugButtonText = button("DebugMessages", "", menu.ToggleDebug, menu.debugGroup.transform).GetComponentInChildren<Text>();
		button("Reset", "Reset", menu.Reset, menu.debugGroup.transform);
		button("CustomAd", "Ad", menu.CustomAd, menu.debugGroup.transform);
	}

	/// <summary>
	/// First-visit help as a scene holds it (the stats and score pages, whose bars ask HelpActivator
	/// whether help is open): HelpActivator and its HelpUI, whose children are the pages.
	/// </summary>
	public static HelpActivator FirstVisitHelp(Transform canvas, string name, int pages) {
		var help = Make(name, canvas, typeof(RectTransform)).AddComponent<HelpUI>();
		for (int p = 1; p <= pages; p++) HelpPage(name + p, help.transform, help.NextPage, help.PrevPage);
		var activator = Make<HelpActivator>("HelpActivator", canvas);
		activator.helpUI = help;
		return activator;
	}

	/// <summary>
	/// The play-along scenes' help (SingletonPAGGameScript.helpUI, EchoOptionsDialog.helpUI): a set of
	/// pages for each kind of instrument, for the game and for its settings, all children of the help.
	/// </summary>
	public static HelpForDifferentInstrumentsUI InstrumentHelp(Transform canvas) {
		var help = Make("InstrumentHelp", canvas, typeof(RectTransform)).AddComponent<HelpForDifferentInstrumentsUI>();
		Func<string, int, GameObject[]> pages = (set, count) =>
			Enumerable.Range(1, count).Select(p => HelpPage(set + p, help.transform, help.NextPage, help.PrevPage)).ToArray();
		help.normalPages = pages("Help", 3);
		help.pianoPages = pages("PianoHelp", 3);
		help.guitarPages = pages("GuitarHelp", 3);
		help.guitarChordPages = pages("GuitarChordHelp", 3);
		help.normalSettingPages = pages("SettingsHelp", 2);
		help.pianoSettingPages = pages("PianoSettingsHelp", 2);
		help.guitarSettingPages = pages("GuitarSettingsHelp", 2);
		help.guitarChordSettingPages = pages("GuitarChordSettingsHelp", 2);
		return help;
	}

	static GameObject HelpPage(string name, Transform parent, UnityEngine.Events.UnityAction next, UnityEngine.Events.UnityAction prev) {
		GameObject page = Make(name, parent, typeof(RectTransform), typeof(Image));
		UiButton("Next", page.transform, "Next", next);
		UiButton("Prev", page.transform, "Prev", prev);
		return page;
	}
}
