// Stand-in for the Windows Media Player control on this machine: the WMPLib interfaces the Music
// page calls, and a library read from the user's Music folder. It plays no sound.
using System;
using System.Collections.Generic;
using System.IO;

namespace WMPLib
{
	public enum WMPPlayState
	{
		wmppsUndefined = 0,
		wmppsStopped = 1,
		wmppsPaused = 2,
		wmppsPlaying = 3,
		wmppsReady = 10
	}

	public interface IWMPSettings
	{
		int volume { get; set; }
		bool mute { get; set; }
		bool getMode(string bstrMode);
		void setMode(string bstrMode, bool varfMode);
	}

	public interface IWMPControls
	{
		void play();
		void pause();
		void stop();
		void next();
		void previous();
	}

	public interface IWMPMedia
	{
		string name { get; }
		string getItemInfo(string bstrItemName);
	}

	public interface IWMPMedia3 : IWMPMedia
	{
		int getAttributeCountByType(string bstrType, string bstrLanguage);
		object getItemInfoByType(string bstrType, string bstrLanguage, int lIndex);
	}

	public interface IWMPPlaylist
	{
		string name { get; }
		int count { get; }
		IWMPMedia this[int lIndex] { get; }
		void clear();
		void appendItem(IWMPMedia pIWMPMedia);
	}

	public interface IWMPStringCollection
	{
		int count { get; }
		string Item(int lIndex);
	}

	public interface IWMPPlaylistArray
	{
		int count { get; }
		IWMPPlaylist Item(int lIndex);
	}

	public interface IWMPMediaCollection
	{
		IWMPStringCollection getAttributeStringCollection(string bstrAttribute, string bstrMediaType);
		IWMPPlaylist getByAttribute(string bstrAttribute, string bstrValue);
	}

	public interface IWMPPlaylistCollection
	{
		IWMPPlaylistArray getAll();
		IWMPPlaylistArray getByName(string bstrName);
	}

	/// <summary>A track: Music/Artist/Album/file, named by the file's title.</summary>
	internal class Media : IWMPMedia3
	{
		readonly string _path;

		public Media(string path) { _path = path; }

		public string name { get { return Path.GetFileNameWithoutExtension(_path); } }

		public string getItemInfo(string bstrItemName)
		{
			switch (bstrItemName)
			{
				case "Artist":
				case "Author":
					return Folder(2);
				case "Album":
				case "WM/AlbumTitle":
					return Folder(1);
				case "SourceURL":
					return _path;
				default:
					return "";
			}
		}

		// No embedded pictures.
		public int getAttributeCountByType(string bstrType, string bstrLanguage) { return 0; }
		public object getItemInfoByType(string bstrType, string bstrLanguage, int lIndex) { return ""; }

		// Name of the folder 'up' levels above the file.
		string Folder(int up)
		{
			string dir = _path;
			for (int i = 0; i < up; i++)
				dir = Path.GetDirectoryName(dir) ?? "";
			return Path.GetFileName(dir);
		}
	}

	internal class Playlist : IWMPPlaylist
	{
		internal readonly List<IWMPMedia> Items = new List<IWMPMedia>();
		// Told of every change, for the player's own queue.
		internal Action Changed;

		public Playlist(string name) { this.name = name; }

		public string name { get; private set; }
		public int count { get { return Items.Count; } }
		public IWMPMedia this[int lIndex] { get { return Items[lIndex]; } }

		public void clear() { Items.Clear(); if (Changed != null) Changed(); }
		public void appendItem(IWMPMedia pIWMPMedia) { Items.Add(pIWMPMedia); if (Changed != null) Changed(); }
	}

	internal class StringCollection : IWMPStringCollection
	{
		readonly List<string> _items;
		public StringCollection(List<string> items) { _items = items; }
		public int count { get { return _items.Count; } }
		public string Item(int lIndex) { return _items[lIndex]; }
	}

	internal class PlaylistArray : IWMPPlaylistArray
	{
		readonly List<IWMPPlaylist> _items;
		public PlaylistArray(List<IWMPPlaylist> items) { _items = items; }
		public int count { get { return _items.Count; } }
		public IWMPPlaylist Item(int lIndex) { return _items[lIndex]; }
	}

	internal class Settings : IWMPSettings
	{
		readonly Dictionary<string, bool> _modes = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

		public int volume { get; set; } = 50;
		public bool mute { get; set; }

		public bool getMode(string bstrMode)
		{
			bool on;
			return _modes.TryGetValue(bstrMode, out on) && on;
		}

		public void setMode(string bstrMode, bool varfMode) { _modes[bstrMode] = varfMode; }
	}

	/// <summary>
	/// The audio files under the Music folder, laid out Artist/Album/track, and the .m3u playlists
	/// there. Read afresh on each call.
	/// </summary>
	internal class Library : IWMPMediaCollection, IWMPPlaylistCollection
	{
		static readonly string[] AudioTypes = { ".mp3", ".wma", ".wav", ".ogg", ".flac", ".m4a" };

		static string Root
		{
			get { return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic); }
		}

		static string[] Sorted(string[] paths)
		{
			Array.Sort(paths, StringComparer.Ordinal);
			return paths;
		}

		static List<IWMPMedia> Tracks()
		{
			List<IWMPMedia> tracks = new List<IWMPMedia>();
			if (!Directory.Exists(Root))
				return tracks;
			foreach (string artist in Sorted(Directory.GetDirectories(Root)))
				foreach (string album in Sorted(Directory.GetDirectories(artist)))
					foreach (string file in Sorted(Directory.GetFiles(album)))
						if (Array.IndexOf(AudioTypes, Path.GetExtension(file).ToLowerInvariant()) >= 0)
							tracks.Add(new Media(file));
			return tracks;
		}

		static List<IWMPPlaylist> Playlists(string name)
		{
			List<IWMPPlaylist> playlists = new List<IWMPPlaylist>();
			if (!Directory.Exists(Root))
				return playlists;
			foreach (string file in Sorted(Directory.GetFiles(Root, "*.m3u", SearchOption.AllDirectories)))
			{
				Playlist playlist = new Playlist(Path.GetFileNameWithoutExtension(file));
				if (name != null && !string.Equals(playlist.name, name, StringComparison.OrdinalIgnoreCase))
					continue;
				// Entries are paths, relative to the playlist's folder or absolute; '#' lines are comments.
				foreach (string line in File.ReadAllLines(file))
					if (line.Trim() != "" && !line.StartsWith("#"))
						playlist.Items.Add(new Media(Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), line.Trim()))));
				playlists.Add(playlist);
			}
			return playlists;
		}

		public IWMPStringCollection getAttributeStringCollection(string bstrAttribute, string bstrMediaType)
		{
			List<string> values = new List<string>();
			if (string.Equals(bstrMediaType, "Audio", StringComparison.OrdinalIgnoreCase))
			{
				foreach (IWMPMedia media in Tracks())
				{
					string value = media.getItemInfo(bstrAttribute);
					if (value != "" && !values.Contains(value))
						values.Add(value);
				}
			}
			return new StringCollection(values);
		}

		public IWMPPlaylist getByAttribute(string bstrAttribute, string bstrValue)
		{
			Playlist playlist = new Playlist(bstrValue);
			foreach (IWMPMedia media in Tracks())
				if (string.Equals(media.getItemInfo(bstrAttribute), bstrValue, StringComparison.OrdinalIgnoreCase))
					playlist.Items.Add(media);
			return playlist;
		}

		public IWMPPlaylistArray getAll() { return new PlaylistArray(Playlists(null)); }
		public IWMPPlaylistArray getByName(string bstrName) { return new PlaylistArray(Playlists(bstrName ?? "")); }
	}
}
