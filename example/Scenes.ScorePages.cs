using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The score page after a play, the song's play history and the stats page. Their cameras make a world
/// unit one screen pixel, with the origin at the bottom left of the screen.
/// </summary>
public static partial class Scenes {
	static partial void RegisterScorePages() {
		Engine.SceneBuilders["EchoScoreScene"] = ScorePage;
		Engine.SceneBuilders["EchoHistoryScene"] = HistoryPage;
		Engine.SceneBuilders["StatsScene"] = StatsPage;
		// The project runs the page scroller before the touch manager, so the end of a drag is swallowed, not taken as a tap.
		Engine.ExecutionOrder[typeof(FullPageScrollManager)] = -100;
	}

	static Camera PixelCamera(string name = "Main Camera") {
		Camera camera = name == "Main Camera" ? MainCamera(Vector3.zero) : Make<Camera>(name);
		camera.orthographicSize = Screen.height / 2f;
		camera.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, -10);
		return camera;
	}

	static TextMesh WorldText(string name, Transform parent, float x, float y) {
		var text = Make(name, parent, typeof(MeshRenderer)).AddComponent<TextMesh>();
		text.transform.localPosition = new Vector3(x, y, 0);
		return text;
	}

	static Renderer ScaledQuad(string name, Transform parent, float width, float height) {
		GameObject quad = Quad(name, parent);
		quad.transform.localScale = new Vector3(width, height, 1);
		return quad.GetComponent<Renderer>();
	}

	/// <summary>A score bar: its track, the part filled, the label at each end and, on the stats page, the see-best button.</summary>
	static EchoProgressBar ScoreBar(string name, float width, float height, bool seeBest) {
		var bar = Make<EchoProgressBar>(name);
		bar.w = width;
		bar.h = height;
		bar.emptyBarRenderer = ScaledQuad("EmptyBar", bar.transform, width, height);
		bar.fullBarRenderer = ScaledQuad("FullBar", bar.transform, width, height);
		bar.leftText = WorldText("LeftText", bar.transform, -width / 2 + 10, 0);
		bar.rightText = WorldText("RightText", bar.transform, width / 2 - 70, 0);
		bar.leftTextMaxSize = width / 2;
		bar.voidMaterial = Mat("Void", Color.grey);
		bar.greyedOutText = Mat("GreyedOutText", Color.grey);
		if (seeBest) {
			bar.seeHistory = Make<ClickableSeeBest>("SeeBest", bar.transform);
			bar.seeHistory.transform.localPosition = new Vector3(width / 2 + 60, 0, 0);
			bar.seeHistory.w = 100;
			bar.seeHistory.h = height;
			WorldText("SeeBestLabel", bar.seeHistory.transform, 0, 0).text = "See Best";
		}
		return bar;
	}

	/// <summary>A page's button, named apart from the play-along menu's buttons of the same label.</summary>
	static Button MenuButton(string label, Transform canvas, UnityEngine.Events.UnityAction tick, UnityEngine.Events.UnityAction onClick) {
		Button button = UiButton(label + "Button", canvas, label, tick);
		button.onClick.AddListener(onClick);
		return button;
	}

	static void ScorePage() {
		PixelCamera();
		RectTransform canvas = Canvas();
		FirstVisitHelp(canvas, "ScorePageHelp", 1);
		// The ad builds keep their ads object and the guitar builds their chord list across scenes; in
		// the other builds the score page, which may show an ad or a chord song's bars, holds its own.
		if (Object.FindObjectOfType<TestUnityAds>() == null) Make<TestUnityAds>("TestUnityAds");
		if (Object.FindObjectOfType<ChordList>() == null) MakeChordList(null);

		var page = Make<EchoScorePageManager>("EchoScorePageManager");
		page.progressBarPrefab = Engine.Prefab(() => ScoreBar("ScoreBar", 340, 40, false).gameObject);
		page.leftX = 200;
		page.rightX = 560;
		page.startBarY = 580;
		page.barEachY = 48;
		page.songTitle = WorldText("SongTitle", page.transform, 512, 730);
		page.summaryText = WorldText("SummaryText", page.transform, 512, 690);
		page.timeText = WorldText("TimeText", page.transform, 150, 650);
		page.dateAndTimeOfDay = WorldText("DateAndTimeOfDay", page.transform, 450, 650);
		page.tempoText = WorldText("TempoText", page.transform, 800, 650);
		page.touchAnythingText = WorldText("TouchAnythingText", page.transform, 512, 40);
		page.scoreFingerChartDestination = new Vector3(880, 560, -6);
		page.scoreFingerChartScale = 4;
		page.guitarTabChartPrefab = Engine.Prefab(() => {
			var chart = Make<FingeringChartBoxTab>("ScorePageChordChart");
			chart.chartWidth = 120;
			chart.boxHeight = 160;
			chart.yOffset = 0;
			chart.rend = ScaledQuad("ChordFingering", chart.transform, 120, 160);
			return chart.gameObject;
		});

		// Draws only the note of the bar tapped, so it stays still: its scrolling Update is off.
		var staff = Make<NoteDrawer>("NoteDrawer");
		staff.enabled = false;
		staff.staffCorner = Make("StaffCorner", staff.transform).transform;
		staff.staffCorner.position = new Vector3(800, 300, 0);
		staff.noteDestination = Make("Notes", staff.transform).transform;
		staff.noteStartOffsetX = 40;
		staff.staffSpaceWidth = 10;
		staff.ledgerLineLength = 24;
		staff.blackMat = Mat("Black", Color.black);
		staff.notePrefabs = NoteLengths.Select(n => QuadPrefab("Note" + n)).ToArray();
		staff.sharpPrefab = QuadPrefab("Sharp");
		staff.flatPrefab = QuadPrefab("Flat");
		staff.naturalPrefab = QuadPrefab("Natural");

		var ui = Make<EchoScoreUI>("EchoScoreUI");
		ui.asrc = ui.gameObject.AddComponent<AudioSource>();
		ui.replayButton = MenuButton("Replay", canvas, ui.PlayMenuTick, page.Replay);
		ui.continueButton = MenuButton("Continue", canvas, ui.PlayMenuTick, page.Continue);
		ui.backButton = MenuButton("Back", canvas, ui.PlayMenuTick, page.Back);
		ui.historyButton = MenuButton("History", canvas, ui.PlayMenuTick, page.History);
		ui.statsButton = MenuButton("Stats", canvas, ui.PlayMenuTick, page.Stats);
		ui.twitterButton = MenuButton("Twitter", canvas, ui.PlayMenuTick, ui.TwitterButton);
		ui.mailButton = MenuButton("Mail", canvas, ui.PlayMenuTick, ui.SendEmailButton);
		ui.previewRecordingButton = MenuButton("PreviewRecording", canvas, ui.PlayMenuTick, ui.PreviewRecordingButton);
		ui.previewRecordingButton.image.sprite = SpriteArt("PlayPerformanceUp");
		ui.previewRecordingButton.spriteState = new SpriteState { pressedSprite = SpriteArt("PlayPerformanceDown") };
		ui.stopSpriteUp = SpriteArt("StopPerformanceUp");
		ui.stopSpriteDown = SpriteArt("StopPerformanceDown");
	}

	static void HistoryPage() {
		PixelCamera();
		// The limit EchoHistoryManager sets is in pages, a screen's width each.
		var scroller = Make<FullPageScrollManager>("FullPageScrollManager");
		scroller.clampingInScaledScreenspace = true;
		var graph = Make<ScrollHistoryGraphManager>("ScrollHistoryGraphManager");
		graph.scrollContent = Make("Graph").transform;

		var history = Make<EchoHistoryManager>("EchoHistoryManager");
		history.songTitle = WorldText("SongTitle", history.transform, 512, 730);
		history.junkGoesHere = Make("Bars", graph.scrollContent).transform;
		history.bottomLeftCorner = Make("BottomLeftCorner", history.transform).transform;
		history.bottomLeftCorner.position = new Vector3(40, 160, 0);
		history.fullHeight = 480;
		history.maxBarWidth = 300;
		history.minBarWidth = 56;
		history.spacing = 20;
		history.boxRadius = 3;
		history.minHeight = 10;
		history.totalChartWidth = 900;
		history.hideTextUnderWidth = 40;
		history.barGraphPrefab = Engine.Prefab(() => {
			var bar = Make<BarGraphBox>("HistoryBar");
			bar.text = WorldText("Score", bar.transform, 0, 20);
			bar.dateText = WorldText("Date", bar.transform, 0, -30);
			bar.whiteMaterial = Mat("White", Color.white);
			bar.blackMaterial = Mat("Black", Color.black);
			return bar.gameObject;
		});

		RectTransform canvas = Canvas();
		var ui = canvas.gameObject.AddComponent<HistoryUI>();
		ui.mailButton = MenuButton("Mail", canvas, ui.PlayMenuTick, ui.MailButton);
		MenuButton("Play", canvas, ui.PlayMenuTick, ui.Play);
		MenuButton("Stats", canvas, ui.PlayMenuTick, ui.Stats);
	}

	static void StatsPage() {
		PixelCamera();
		RectTransform canvas = Canvas();
		FirstVisitHelp(canvas, "StatsPageHelp", 1);
		Make<HistoryManager>("HistoryManager");

		var stats = Make<StatsPageManager>("StatsPageManager");
		// The camera that shows the list of bars; a bar out of its sight takes no tap.
		stats.secondCamera = PixelCamera("BarsCamera");
		stats.totalCorrectText = WorldText("TotalCorrectText", stats.transform, 150, 730);
		stats.consecutiveText = WorldText("ConsecutiveText", stats.transform, 450, 730);
		stats.bestText = WorldText("BestText", stats.transform, 750, 730);
		stats.totalSongsCorrectBar = ScoreBar("SongsPlayedCorrectlyBar", 600, 40, false);
		stats.totalSongsCorrectBar.transform.position = new Vector3(400, 670, 0);
		stats.progressBarPrefab = Engine.Prefab(() => ScoreBar("SongBar", 600, 40, true).gameObject);
		stats.barX = 400;
		stats.startBarY = 600;
		stats.barEachY = 56;
		stats.barHolder = Make("BarHolder");
		var scroller = stats.barHolder.AddComponent<FullPageScrollManager>();
		scroller.scrollX = false;
		scroller.scrollY = true;

		var ui = canvas.gameObject.AddComponent<StatsUI>();
		ui.achievementsButton = MenuButton("Achievements", canvas, ui.PlayMenuTick, ui.ShowAchievements);
		ui.mailButton = MenuButton("Mail", canvas, ui.PlayMenuTick, ui.MailButton);
		ui.sendReportButton = MenuButton("SendReport", canvas, ui.PlayMenuTick, ui.MailButton);
	}
}
