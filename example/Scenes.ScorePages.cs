using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// The score page after a play, the song's play history and the stats page. Their cameras make a
// world unit one screen pixel, with the origin at the bottom left of the screen.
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

	static MeshRenderer UnitQuad(string name, Transform parent, float width, float height) {
		var quad = Make(name, parent, typeof(MeshFilter));
		quad.GetComponent<MeshFilter>().mesh = new Mesh { name = name,
			vertices = new[] { new Vector3(-0.5f, 0.5f, 0), new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0) } };
		quad.transform.localScale = new Vector3(width, height, 1);
		var renderer = quad.AddComponent<MeshRenderer>();
		renderer.material = new Material { name = name };
		return renderer;
	}

	/// <summary>A score bar: its track, the part filled, the label at each end and, on the stats page, the see-best button.</summary>
	static EchoProgressBar ScoreBar(string name, float width, float height, bool seeBest) {
		var bar = Make<EchoProgressBar>(name);
		bar.w = width;
		bar.h = height;
		bar.emptyBarRenderer = UnitQuad("EmptyBar", bar.transform, width, height);
		bar.fullBarRenderer = UnitQuad("FullBar", bar.transform, width, height);
		bar.leftText = WorldText("LeftText", bar.transform, -width / 2 + 10, 0);
		bar.rightText = WorldText("RightText", bar.transform, width / 2 - 70, 0);
		bar.leftTextMaxSize = width / 2;
		bar.voidMaterial = new Material { name = "Void" };
		bar.greyedOutText = new Material { name = "GreyedOutText" };
		if (seeBest) {
			bar.seeHistory = Make<ClickableSeeBest>("SeeBest", bar.transform);
			bar.seeHistory.transform.localPosition = new Vector3(width / 2 + 60, 0, 0);
			bar.seeHistory.w = 100;
			bar.seeHistory.h = height;
			WorldText("SeeBestLabel", bar.seeHistory.transform, 0, 0).text = "See Best";
		}
		return bar;
	}

	/// <summary>The help shown on the first visit (pages are the help's children), and its activator.</summary>
	static void FirstVisitHelp(string name, Transform canvas) {
		var help = Make<HelpUI>(name, canvas);
		var page = Make(name + "Page", help.transform, typeof(RectTransform));
		UiButton(name + "Next", page.transform, "Next", help.NextPage);
		Make<HelpActivator>("HelpActivator").helpUI = help;
	}

	static Button MenuButton(string name, Transform canvas, UnityEngine.Events.UnityAction tick, UnityEngine.Events.UnityAction onClick) {
		Button button = UiButton(name, canvas, name, tick);
		button.onClick.AddListener(onClick);
		return button;
	}

	/// <summary>The score page's fingering chart for one note of an instrument with a key chart; none for the others, whose score page plays the note instead.</summary>
	static GameObject ScorePageChart(BuildMode.Instrument instrument) {
		var table = FingeringChartBox.FingeringsFor(instrument);
		if (table == null) return null;
		int holes = table.Values.Min(f => f.Length);
		return Engine.Prefab(() => {
			var chart = Make<FingeringChartBoxSingle>("ScorePageFingeringChart");
			chart.text = WorldText("Pitch", chart.transform, 0, -4);
			chart.touchHoles = Enumerable.Range(0, holes).Select(h => {
				MeshRenderer hole = UnitQuad("Hole" + h, chart.transform, 1, 1);
				hole.transform.localPosition = new Vector3(0, -6 - 2 * h, -1);
				return (Renderer)hole;
			}).ToArray();
			// Each kind of key has its picture: up to 22 kinds, or two for each of the bassoon's keys.
			chart.holeTextures = Enumerable.Range(0, Mathf.Max(22, 2 * holes)).Select(k => (Texture)Art("FingeringHole" + k)).ToArray();
			chart.whiteMaterial = new Material { name = "White" };
			chart.blackMaterial = new Material { name = "Black", color = Color.black };
			return chart.gameObject;
		});
	}

	static GameObject ScoreNote(string name) {
		return Engine.Prefab(() => UnitQuad(name, null, 12, 40).gameObject);
	}

	static void ScorePage() {
		PixelCamera();
		RectTransform canvas = Canvas();
		FirstVisitHelp("ScorePageHelp", canvas);
		Make<TestUnityAds>("TestUnityAds");
		// The guitar builds keep their chord list across scenes; the score page of a chord song in another build holds one.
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
			chart.rend = UnitQuad("ChordFingering", chart.transform, 120, 160);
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
		staff.blackMat = new Material { name = "Black", color = Color.black };
		staff.notePrefabs = new GameObject[10];
		staff.notePrefabs[5] = ScoreNote("QuarterNote");
		staff.sharpPrefab = ScoreNote("Sharp");
		staff.flatPrefab = ScoreNote("Flat");
		staff.naturalPrefab = ScoreNote("Natural");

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
			bar.whiteMaterial = new Material { name = "White" };
			bar.blackMaterial = new Material { name = "Black", color = Color.black };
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
		FirstVisitHelp("StatsPageHelp", canvas);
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
