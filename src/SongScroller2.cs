using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The song list: the song packs, then the songs of the context's category ("All" unless given),
/// riff songs last. A song's button starts it in its play-along scene; a pack's button lists the
/// pack's songs.
/// </summary>
public class SongScroller2 : ListViewScroller2<SongScroller2.SongItem2> {
	public Texture2D songIcon;
	public Texture2D riffIcon;
	public Texture2D packIcon;

	protected override void Start() {
		// Let's not remain in lesson mode, OK?
		LessonManager.EndLessonMode();

		string category = "All";
		string scrollTo = null;
		SingletonScript<LoadingManager>.i.GetContext("Category", delegate(object value) {
			category = (string)value;
		});
		SingletonScript<LoadingManager>.i.GetContext("ScrollToSongFilename", delegate(object value) {
			scrollTo = (string)value;
		});

		List<SongItem2> items = new List<SongItem2>();
		if (category == "All" && !SingletonScript<BuildMode>.i.HideSongPacks) {
			List<SongList.SongPack> packs = new List<SongList.SongPack>(SingletonScript<SongList>.i.GetSongPacks());
			packs.Sort((a, b) => SongList.TitularCompare(a.name, b.name));
			items.AddRange(packs.Select(pack => new SongPackItem2(pack, packIcon)));
		}

		// A category names the songs filed under it or in the pack of that name.
		List<SongItem2> songs = SingletonScript<SongList>.i.GetNonHiddenSongs()
			.Where(s => Shown(s) && (category == "All" || s.categories.Contains(category) || s.songpacks.Contains(category)))
			.Select(s => new SongItem2(s, s.HasTabs() ? riffIcon : songIcon)).ToList();
		songs.Sort((a, b) => {
			int riff = SongList.RiffTypeCompare(a, b);
			return riff != 0 ? riff : SongList.TitularCompare(a.song.title, b.song.title);
		});
		items.AddRange(songs);
		dataItems = items;

		// Scrolled to the song first, so that a position saved when leaving the list wins on return.
		int index = items.FindIndex(item => item.song != null && item.song.filename == scrollTo);
		if (index >= 0) {
			ScrollTo(index);
		}

		base.Start();
	}

	/// <summary>
	/// Chord (riff) songs are listed only where riff songs are shown, and not on Android; note songs
	/// unless the build hides single-note songs.
	/// </summary>
	static bool Shown(SongParser.Song song) {
		if (song.HasTabs()) {
			return SingletonScript<BuildMode>.i.showRiffSongs && Application.platform != RuntimePlatform.Android;
		}
		return !SingletonScript<BuildMode>.i.HideSingleNoteSongs;
	}

	public override void ButtonPressed(ListScrollerData2 _item) {
		SongItem2 item = _item as SongItem2;
		Debug.Log("List Item '" + item.name + "' clicked.");
		SingletonScript<SoundEffectManager>.i.PlayMenuTick();

		SongPackItem2 packItem = item as SongPackItem2;
		if (packItem != null) {
			SingletonScript<LoadingManager>.i.PushScene("SongScroller", SingletonScript<LoadingManager>.i.CreateContext("Category", packItem.pack.name));
			return;
		}

		Dictionary<string, object> context = SingletonScript<LoadingManager>.i.CreateEchoGameSongContext(item.song.filename, SingletonPAGGameScript.GameMode.SongMode);
		SingletonScript<LoadingManager>.i.PushScene(item.song.HasTabs() ? "GuitarTabPAG" : "EchoGameScene", context);
	}

	public class SongItem2 : ListScrollerData2 {
		public SongParser.Song song;
		public bool riffMode;

		/// <summary>
		/// A song's row: its title, and its categories as the description.
		/// </summary>
		public SongItem2(SongParser.Song song, Texture2D icon) : base(true, icon, song.title, string.Join(", ", song.categories.ToArray())) {
			this.song = song;
			riffMode = song.HasTabs();
		}

		protected SongItem2(Texture2D icon, string name, string description) : base(true, icon, name, description) {
		}
	}

	public class SongPackItem2 : SongItem2 {
		public SongList.SongPack pack;

		public SongPackItem2(SongList.SongPack pack, Texture2D icon) : base(icon, pack.name, pack.songs.Count + " songs") {
			this.pack = pack;
			pack.songPackItem = this;
		}
	}
}
