/// <summary>
/// The song list screen; for now only its rows, which SongList refers to.
/// </summary>
public class SongScroller2 {
	public class SongItem2 : ListScrollerData2 {
		public SongParser.Song song;
		public bool riffMode;
	}

	public class SongPackItem2 : ListScrollerData2 {
		public SongList.SongPack pack;
	}
}
