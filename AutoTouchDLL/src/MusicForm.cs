/*
 * Runs a full-screen touch music screen around a hidden Windows Media Player control. InitForm
 * hooks the controlling form's volume, mute, track, play/pause, push/pop pause and shuffle events
 * to this form's handlers. ParseSkin reads layout, fonts, hotspots and the shuffle highlight from
 * a skin node, then calls SkinChange to apply them. A mouse-up on a hotspot dispatches by name;
 * the artist, album and playlist choices show a KeyScreen and pass the entered text to
 * ProcessInputString, which queues and plays tracks. OnMediaChange refreshes the now-playing
 * labels and cover art, and OnPushPause and OnPopPlayState share a stack of saved play states.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WMPLib;
using AxWMPLib;
using System.Xml;
using System.Collections;

namespace AutoTouchDLL
{
	/// <summary>
	/// Summary description for MusicForm.
	/// </summary>
	internal class MusicForm : ATBase
	{
		private AxWindowsMediaPlayer axWindowsMediaPlayer;
		private System.Windows.Forms.Label labelNowPlayingTitle;
		private System.Windows.Forms.Label labelNowPlayingArtist;
		private System.Windows.Forms.Label labelNowPlayingAlbum;
		/// <summary>
		/// Set by OnClickArtist, OnClickAlbum or OnClickPlaylist just before a dialog opens, then
		/// read by ProcessInputString. The value "Artist" is what triggers the album chooser there.
		/// </summary>
		private string _strCurrentAttribute;
		/// <summary>
		/// Either "Audio" or "Playlist"; "Playlist" makes ProcessInputString look the entered text
		/// up as a playlist name instead of a media attribute value.
		/// </summary>
		private string _strWhichMedia;
		private System.Windows.Forms.PictureBox pictureAlbum;

		/// <summary>
		/// Loaded in SkinChange and drawn by OnPaintForm; the previous image is disposed only after
		/// a new one loads.
		/// </summary>
		Image _imageShuffleOn;
		/// <summary>
		/// True makes selections append to the current playlist; false makes them clear or replace
		/// it.
		/// </summary>
		bool _bAddNewItemsToPlayList=true;
		/// <summary>
		/// Tracks shuffle only as toggled by OnClickShuffle, and only controls whether the
		/// highlight is painted.
		/// </summary>
		bool _shuffle;
		/// <summary>
		/// Created in InitForm, so OnPushPause or OnPopPlayState before InitForm would hit a null
		/// stack.
		/// </summary>
		Stack _statestack;

		/// <summary>
		/// These defaults match the designer layout and are overwritten by matching nodes in
		/// ParseSkin.
		/// </summary>
		string strShuffleHighlightImage = "Glowing Shuffle.png";
		Point ptShuffleHighlight = new Point( 569,474 );
		Rectangle rcAlbum = new Rectangle(32, 216, 200, 200);
		Rectangle rcArtistsName = new Rectangle(248, 240, 528, 48 );
		Font fontArtist;
		Color colorArtist = Color.FromArgb(255, 255, 255);
		Rectangle rcAlbumName = new Rectangle(248, 344, 552, 40);
		Font fontAlbum;
		Color colorAlbum = Color.FromArgb(255, 255, 255);
		Rectangle rcTrackName = new Rectangle(248, 288, 520, 56);
		Font fontTrack;
		Color colorTrack = Color.FromArgb(255, 255, 255);

		public MusicForm() 
		{
			InitializeComponent();
		}	

		public override void InitForm(ControllingForm control)
		{
			base.InitForm (control);

			// Must exist before the pause events below can fire, since both pause handlers use it.
			_statestack = new Stack();

			SetStyle(ControlStyles.OptimizedDoubleBuffer,true);
			TopMost = true;
			FormBorderStyle = FormBorderStyle.None;
			
			_controlForm.OnMusicVolumeChanged += new ControllingForm.MusicVolumeChangedEvent(OnMusicVolumeChange);
			_controlForm.OnMute += new ControllingForm.MuteEvent(OnClickMute);
			_controlForm.OnNextTrack += new ControllingForm.NextTrackEvent(OnClickNext);
			_controlForm.OnPrevTrack += new ControllingForm.PrevTrackEvent(OnClickPrevious);
			_controlForm.OnPlayPause += new ControllingForm.PlayPauseEvent(OnClickPlayPause);
			_controlForm.OnPopPause += new ControllingForm.PopPauseEvent(OnPopPlayState);
			_controlForm.OnPushPause += new ControllingForm.PushPauseEvent(OnPushPause);
			_controlForm.OnShuffle += new ControllingForm.ShuffleEvent(OnClickShuffle);
		}

		public override string SkinningName {
			get { return "Music"; }
		}

		public override void SkinChange()
		{
			// Suspending layout lets all the bounds, font and colour changes below apply in one
			// layout pass.
			SuspendLayout();
			base.SkinChange();
			// Loaded from the path set by ParseSkin, so a skin has to be parsed before this runs;
			// a missing file throws out of the skin change and keeps the old image.
			Image imageOld = _imageShuffleOn;
			_imageShuffleOn = Image.FromFile(strShuffleHighlightImage);
			if (imageOld != null)
				imageOld.Dispose();

			labelNowPlayingAlbum.Location = rcAlbumName.Location;
			labelNowPlayingAlbum.Size = rcAlbumName.Size;
			labelNowPlayingAlbum.Font = fontAlbum;
			labelNowPlayingAlbum.ForeColor = colorAlbum;

			pictureAlbum.Location = rcAlbum.Location;
			pictureAlbum.Size = rcAlbum.Size;
			pictureAlbum.SizeMode = PictureBoxSizeMode.StretchImage;

			labelNowPlayingArtist.Location = rcArtistsName.Location;
			labelNowPlayingArtist.Size = rcArtistsName.Size;
			labelNowPlayingArtist.Font = fontArtist;
			labelNowPlayingArtist.ForeColor = colorArtist;

			labelNowPlayingTitle.Location = rcTrackName.Location;
			labelNowPlayingTitle.Size = rcTrackName.Size;
			labelNowPlayingTitle.Font = fontTrack;
			labelNowPlayingTitle.ForeColor = colorTrack;

			// Restores the saved music volume on each skin change, so a reskin does not reset
			// loudness.
			axWindowsMediaPlayer.settings.volume = _controlForm.formSettings.MusicVolume;
			ResumeLayout();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MusicForm));
			this.axWindowsMediaPlayer = new AxWMPLib.AxWindowsMediaPlayer();
			this.labelNowPlayingTitle = new System.Windows.Forms.Label();
			this.labelNowPlayingArtist = new System.Windows.Forms.Label();
			this.labelNowPlayingAlbum = new System.Windows.Forms.Label();
			this.pictureAlbum = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.axWindowsMediaPlayer)).BeginInit();
			this.SuspendLayout();
			// 
			// axWindowsMediaPlayer
			// 
			this.axWindowsMediaPlayer.Enabled = true;
			this.axWindowsMediaPlayer.Location = new System.Drawing.Point(864, 8);
			this.axWindowsMediaPlayer.Name = "axWindowsMediaPlayer";
			this.axWindowsMediaPlayer.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWindowsMediaPlayer.OcxState")));
			this.axWindowsMediaPlayer.Size = new System.Drawing.Size(75, 64);
			this.axWindowsMediaPlayer.TabIndex = 0;
			this.axWindowsMediaPlayer.Visible = false;
			this.axWindowsMediaPlayer.PlayStateChange += new AxWMPLib._WMPOCXEvents_PlayStateChangeEventHandler(this.OnPlayStateChange);
			this.axWindowsMediaPlayer.MediaChange += new AxWMPLib._WMPOCXEvents_MediaChangeEventHandler(this.OnMediaChange);
			// 
			// labelNowPlayingTitle
			// 
			this.labelNowPlayingTitle.BackColor = System.Drawing.Color.Transparent;
			this.labelNowPlayingTitle.Font = new System.Drawing.Font("Arial Black", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelNowPlayingTitle.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
			this.labelNowPlayingTitle.Location = new System.Drawing.Point(248, 288);
			this.labelNowPlayingTitle.Name = "labelNowPlayingTitle";
			this.labelNowPlayingTitle.Size = new System.Drawing.Size(520, 56);
			this.labelNowPlayingTitle.TabIndex = 23;
			// 
			// labelNowPlayingArtist
			// 
			this.labelNowPlayingArtist.BackColor = System.Drawing.Color.Transparent;
			this.labelNowPlayingArtist.Font = new System.Drawing.Font("Arial Black", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelNowPlayingArtist.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
			this.labelNowPlayingArtist.Location = new System.Drawing.Point(248, 240);
			this.labelNowPlayingArtist.Name = "labelNowPlayingArtist";
			this.labelNowPlayingArtist.Size = new System.Drawing.Size(528, 48);
			this.labelNowPlayingArtist.TabIndex = 24;
			// 
			// labelNowPlayingAlbum
			// 
			this.labelNowPlayingAlbum.BackColor = System.Drawing.Color.Transparent;
			this.labelNowPlayingAlbum.Font = new System.Drawing.Font("Arial Black", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelNowPlayingAlbum.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
			this.labelNowPlayingAlbum.Location = new System.Drawing.Point(248, 344);
			this.labelNowPlayingAlbum.Name = "labelNowPlayingAlbum";
			this.labelNowPlayingAlbum.Size = new System.Drawing.Size(552, 40);
			this.labelNowPlayingAlbum.TabIndex = 25;
			// 
			// pictureAlbum
			// 
			this.pictureAlbum.BackColor = System.Drawing.Color.Transparent;
			this.pictureAlbum.Location = new System.Drawing.Point(32, 216);
			this.pictureAlbum.Name = "pictureAlbum";
			this.pictureAlbum.Size = new System.Drawing.Size(200, 200);
			this.pictureAlbum.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureAlbum.TabIndex = 36;
			this.pictureAlbum.TabStop = false;
			// 
			// MusicForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 23F);
			this.ClientSize = new System.Drawing.Size(794, 594);
			this.ControlBox = false;
			this.Controls.Add(this.axWindowsMediaPlayer);
			this.Controls.Add(this.labelNowPlayingAlbum);
			this.Controls.Add(this.labelNowPlayingArtist);
			this.Controls.Add(this.labelNowPlayingTitle);
			this.Controls.Add(this.pictureAlbum);
			this.Font = new System.Drawing.Font("Arial Black", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MusicForm";
			this.ShowInTaskbar = false;
			this.Text = "MusicForm";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintForm);
			((System.ComponentModel.ISupportInitialize)(this.axWindowsMediaPlayer)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Asks the media library for the distinct values of _strCurrentAttribute among
		/// _strWhichMedia items and offers them as auto-complete text. The COM collection is copied
		/// into a string array because that is what KeyScreen takes; cancelling the dialog does
		/// nothing.
		/// </summary>
		private void DisplayChoiceScreen()
		{
			IWMPStringCollection col = axWindowsMediaPlayer.mediaCollection.getAttributeStringCollection(_strCurrentAttribute, _strWhichMedia);

			string[] strings = new string[col.count];
			for (int i=0;i<col.count; i++)
			{
				strings[i] = col.Item(i);
			}

			KeyScreen slScreen = new KeyScreen();
			slScreen.AutoComplete = true;
			slScreen.AutoCompleteStrings = strings;
			slScreen.Text = _strCurrentAttribute;
			if ( slScreen.ShowDialog(this) == DialogResult.OK )
			{
				string strValue = slScreen.EnteredText;
				ProcessInputString( strValue );
			}
		}

		private void OnClickArtist()
		{
			_strCurrentAttribute = "Artist";
			_strWhichMedia = "Audio";
			DisplayChoiceScreen();
		}

		private void OnClickAlbum()
		{
			_strCurrentAttribute = "Album";
			_strWhichMedia = "Audio";
			DisplayChoiceScreen();
		}

		private void OnClickPlaylist()
		{
			// The empty attribute becomes the dialog caption below, so the playlist dialog shows
			// no title.
			_strCurrentAttribute = "";
			_strWhichMedia = "Playlist";

			IWMPPlaylistArray arr = axWindowsMediaPlayer.playlistCollection.getAll();
			// With no playlists no dialog is shown at all.
			if ( arr != null && arr.count > 0 )
			{
				string[] strings = new string[arr.count];
				for (int i=0;i<arr.count; i++)
				{
					// A playlist whose name cannot be read leaves a null entry in the
					// auto-complete list rather than stopping the loop.
					try
					{
						strings[i] = arr.Item(i).name;
					}
					catch ( Exception )
					{
					}
				}

				KeyScreen slScreen = new KeyScreen();
				slScreen.AutoComplete = true;
				slScreen.AutoCompleteStrings = strings;
				slScreen.Text = _strCurrentAttribute;

				if ( slScreen.ShowDialog(this) == DialogResult.OK )
				{
					string strValue = slScreen.EnteredText;
					ProcessInputString( strValue );
				}
			}
		}

		private void OnClickHome()
		{
			_controlForm.SwitchTo("main");
		}

		/// <summary>
		/// Every failure, such as an unknown playlist name, is swallowed by the outer catch, so bad
		/// input simply leaves playback unchanged.
		/// </summary>
		private void ProcessInputString( string strValue )
		{
			try
			{
				IWMPPlaylist playlist = null;
				if ( _strWhichMedia == "Playlist" )
				{
					// If several playlists share the name, only the first is used.
					playlist = axWindowsMediaPlayer.playlistCollection.getByName( strValue ).Item(0);
				}
				else
				{
					playlist = axWindowsMediaPlayer.mediaCollection.getByAttribute( _strCurrentAttribute, strValue );
				}

				if ( _strCurrentAttribute == "Artist" )
				{
					// Keys of the table give each album once. For example, 5 tracks on 2 albums
					// give an albums array of 3 with "All" first; the rest follow hashtable order,
					// not track order.
					Hashtable hashTableAlbums = new Hashtable();
					for ( int i=0; i<playlist.count; i++ )
					{
						string strAlbum = playlist[i].getItemInfo("Album");
						hashTableAlbums[strAlbum] = true;
					}

					string[] albums = new string[hashTableAlbums.Count + 1];
					int j = 1;
					albums[0] = "All";
					foreach ( string album in hashTableAlbums.Keys)
					{
						albums[j++] = album;
					}

					ChooseItem formChoose = new ChooseItem();
					formChoose.Items = albums;
					if ( formChoose.ShowDialog() == DialogResult.OK )
					{
						Hashtable hashTableSelected = formChoose.SelectedItems;
						if ( hashTableSelected != null )
						{
							// Choosing "All" adds every track by the artist whatever else was
							// ticked.
							bool bShouldAddAll = hashTableSelected.ContainsKey("All");
							if ( _bAddNewItemsToPlayList == false )
							{
								axWindowsMediaPlayer.currentPlaylist.clear();	// Clears the current playlist
							}

							for ( int i=0; i<playlist.count; i++ )
							{
								string strAlbum = playlist[i].getItemInfo("Album");
								if ( bShouldAddAll || hashTableSelected.ContainsKey(strAlbum) )
								{
									axWindowsMediaPlayer.currentPlaylist.appendItem( playlist[i] );
								}
							}
						}
						// Play is called even when the chooser returned no selection, so whatever
						// was already queued resumes.
						axWindowsMediaPlayer.Ctlcontrols.play();
					}
				}
				else
				{
					// With appending on, the tracks are added after the existing queue; otherwise
					// the whole current playlist is replaced by the result.
					if ( _bAddNewItemsToPlayList == true && playlist != null)
					{
						lock (playlist) 
						{
							for ( int i=0; i<playlist.count; i++ )
							{
								axWindowsMediaPlayer.currentPlaylist.appendItem( playlist[i] );
							}
						}
					}
					else
					{
						axWindowsMediaPlayer.currentPlaylist = playlist;
					}
					axWindowsMediaPlayer.Ctlcontrols.play();
				}
			}
			catch ( Exception  )
			{
			}
		}


		public override void OnPushPause()
		{
			// The state is saved before pausing so the pushed value is the one to restore.
			// Example: playing, push saves Playing; a nested push saves Paused; the first pop
			// leaves it paused and the second restarts play.
			_statestack.Push( axWindowsMediaPlayer.playState );
			axWindowsMediaPlayer.Ctlcontrols.pause();
		}

		public override void OnPopPlayState()
		{
			// A pop with nothing pushed is ignored.
			if ( _statestack.Count > 0 )
			{
				WMPPlayState s = (WMPPlayState) _statestack.Pop();
				// Only a saved playing state restarts playback; any other saved state leaves the
				// player paused.
				if ( s == WMPPlayState.wmppsPlaying )
				{
					axWindowsMediaPlayer.Ctlcontrols.play();
				}
			}

		}

		/// <summary>
		/// Ready and stopped count as reasons to start playing, so a freshly loaded or stopped queue
		/// starts on the first press; every other state goes to pause.
		/// </summary>
		public override void OnClickPlayPause()
		{
			if ( axWindowsMediaPlayer.playState == WMPPlayState.wmppsPaused ||
				axWindowsMediaPlayer.playState == WMPPlayState.wmppsReady ||
				axWindowsMediaPlayer.playState == WMPPlayState.wmppsStopped )
			{
				axWindowsMediaPlayer.Ctlcontrols.play();
			}
			else
			{
				axWindowsMediaPlayer.Ctlcontrols.pause();
			}
		}

		public override void OnClickPrevious()
		{
			axWindowsMediaPlayer.Ctlcontrols.previous();
		}

		public override void OnClickNext()
		{
			axWindowsMediaPlayer.Ctlcontrols.next();
		}

		private void OnMediaChange(object sender, AxWMPLib._WMPOCXEvents_MediaChangeEvent e)
		{
			// Runs on every media change, so an empty or failed currentMedia comes back as a null
			// cast; with no media there is nothing to show, and the labels stay as they were.
			IWMPMedia3 _IWMPMedia3 = (IWMPMedia3)axWindowsMediaPlayer.currentMedia;
			if (_IWMPMedia3 == null)
				return;
			labelNowPlayingTitle.Text = _IWMPMedia3.name;
			labelNowPlayingAlbum.Text = _IWMPMedia3.getItemInfo("WM/AlbumTitle");
			labelNowPlayingArtist.Text = _IWMPMedia3.getItemInfo("Author");
			string strPath = _IWMPMedia3.getItemInfo("SourceURL");
			// Cuts SourceURL back to its folder so cover art is looked up as Folder.jpg beside the
			// track; a path with no platform separator, such as a stream's address, has no folder, so
			// its image path stays null and the try block below clears the picture.
			int iFolder = strPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
			// Example: a SourceURL of C:\Music\Band\Song.mp3 on Windows gives
			// C:\Music\Band\Folder.jpg.
			string strImagePath = iFolder < 0 ? null : strPath.Substring(0, iFolder) + System.IO.Path.DirectorySeparatorChar + "Folder.jpg";
			string strPicture = "";

			// get the WM/Picture enum for this file, if it exists
			int numPictures;
			string strWhichPicture = "WM/Picture";

			if (_IWMPMedia3 != null) 
			{
				numPictures = _IWMPMedia3.getAttributeCountByType(strWhichPicture, "");
				for (int ipic = 0; ipic < numPictures; ipic++) 
				{
					strPicture += _IWMPMedia3.getItemInfoByType(strWhichPicture, "", ipic);
					strPicture += @";";
				}
			}

			try
			{
				// A null path throws here too, landing in the catch that clears the picture.
				Image image = Image.FromFile( strImagePath );
				
				// Scales by the larger of the two ratios so the whole image fits the album
				// rectangle with its aspect ratio kept. Example: 400x300 into 200x200 gives ratioX
				// 2 and ratioY 1.5, so width 200 and height 300/2 = 150. The location is not
				// changed, so a smaller side stays anchored at the rectangle's top-left.
				double ratioX =(double) image.Width / (double) rcAlbum.Size.Width;
				double ratioY = (double) image.Height / (double) rcAlbum.Size.Height;

				if ( ratioX < ratioY )
				{
					pictureAlbum.Width =  (int) (image.Width/ratioY);
					pictureAlbum.Height =  rcAlbum.Height;
				}
				else
				{
					pictureAlbum.Height =  (int) (image.Height/ratioX);
					pictureAlbum.Width =  rcAlbum.Width;
				}

				// The old cover is disposed before the new one is assigned so each track change
				// does not leak an image.
				if (pictureAlbum.Image != null )
				{
					pictureAlbum.Image.Dispose();
					pictureAlbum.Image = null;
				}
				pictureAlbum.Image = image;
			}
			catch ( System.Exception  )
			{
				if (pictureAlbum.Image != null )
					pictureAlbum.Image.Dispose();
				pictureAlbum.Image = null;
			}

		}

		public override void OnClickShuffle()
		{
			// Reads the player's own mode rather than _shuffle, so the toggle follows the player
			// even if the two ever differ; Invalidate repaints so the highlight appears or
			// disappears.
			bool bMode = axWindowsMediaPlayer.settings.getMode("shuffle");
			if ( bMode == true )
			{
				axWindowsMediaPlayer.settings.setMode("shuffle", false);
				_shuffle = false;
				Invalidate();
			}
			else
			{
				axWindowsMediaPlayer.settings.setMode("shuffle", true);
				_shuffle = true;
				Invalidate();
			}
		}

		private void OnPlayStateChange(object sender, AxWMPLib._WMPOCXEvents_PlayStateChangeEvent e)
		{
			if ( e.newState == (int) WMPPlayState.wmppsPaused)
			{
			}
		}

		private void OnClickClearPlaylist()
		{
			// Stops before clearing, then blanks the labels and picture, since no media change
			// arrives to update them.
			axWindowsMediaPlayer.Ctlcontrols.stop();
			axWindowsMediaPlayer.currentPlaylist.clear();
			labelNowPlayingTitle.Text = "";
			labelNowPlayingAlbum.Text = "";
			labelNowPlayingArtist.Text = "";
			if ( pictureAlbum.Image != null )
			{
				pictureAlbum.Image.Dispose();
				pictureAlbum.Image = null;
			}

		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			// Acts only when a hotspot is recorded in _hotspotOn; names are compared in lower
			// case, so skin names are case-insensitive.
			if ( _hotspotOn != null )
			{
				switch ( _hotspotOn.Name.ToLower() )
				{
					case "album":
						OnClickAlbum();
						break;
					case "artist":
						OnClickArtist();
						break;
					case "playlist":
						OnClickPlaylist();
						break;
					case "next":
						OnClickNext();
						break;
					case "prev":
						OnClickPrevious();
						break;
					case "clear":
						OnClickClearPlaylist();
						break;
					case "home":
						OnClickHome();
						break;
					case "shuffle":
						OnClickShuffle();
						break;
					case "playpause":
						OnClickPlayPause();
						break;
					case "volumeup":
						OnClickVolumeUp();
						break;
					case "volumedown":
						OnClickVolumeDown();
						break;
					case "mute":
						OnClickMute();
						break;
					default:
						// Any name not listed here is treated as the name of another screen to
						// switch to, while "home" always goes to "main".
						_controlForm.SwitchTo(_hotspotOn.Name);
						break;
				}
			}
		}

		public override int Volume
		{
			// Reads and writes the player's volume directly, without touching the saved settings.
			get { return axWindowsMediaPlayer.settings.volume; }
			set { 
				axWindowsMediaPlayer.settings.volume = value; 
			}
		}

		internal void OnClickVolumeUp()
		{
			// Volume steps are left to the controlling form rather than changing the player here.
			_controlForm.VolumeUp();
		}

		internal void OnClickVolumeDown()
		{
			_controlForm.VolumeDown();
		}
	
		public override void OnClickMute()
		{
			// Flips the player's mute flag on each call, so two calls restore the previous state.
			axWindowsMediaPlayer.settings.mute = ! axWindowsMediaPlayer.settings.mute;
		}

		private void OnPaintForm(object sender, PaintEventArgs e)
		{
			// Nothing is drawn until shuffle has been turned on through OnClickShuffle and a
			// highlight image has loaded.
			if ( _shuffle && _imageShuffleOn != null )
			{
				e.Graphics.DrawImage( _imageShuffleOn, ptShuffleHighlight );
			}
		}

/// <summary>
/// Walks the music node's children, letting ParseBaseFormProps claim shared properties first; names
/// are matched case-insensitively and unrecognised nodes are skipped. It ends with SkinChange so
/// the parsed rectangles, fonts, colours and shuffle image take effect at once.
/// </summary>
public override void ParseSkin( XmlNode nodeMusic)
{
	base.ParseSkin (nodeMusic);

	for ( XmlNode n = nodeMusic.FirstChild; n != null; n = n.NextSibling )
	{
		if ( ParseBaseFormProps(n) )
		{
			continue;
		}
		// < pressed 
		else if ( string.Compare(n.Name, "pressed", true) == 0 )
		{
			if ( n.Attributes["image"] != null )
				strFilePressedImage = n.Attributes["image"].InnerText;
		}
		// < Shuffle
		else if ( string.Compare(n.Name, "Shuffle", true) == 0 )
		{
			if ( n.Attributes["image"] != null )
				strShuffleHighlightImage = n.Attributes["image"].InnerText;
			if ( n.Attributes["pos"] != null )
			{
				PointConverter pc = new PointConverter();
				// The pos attribute is read in invariant form, such as "569, 474".
				ptShuffleHighlight = (Point) pc.ConvertFromInvariantString( n.Attributes["pos"].InnerText );
			}
		}
		// < AlbumImage 
		else if ( string.Compare( n.Name, "AlbumImage",true ) == 0 )
		{
			if ( n.Attributes["rect"] != null )
			{
				RectangleConverter _rectConverter = new RectangleConverter();
				// The rect attribute is read in invariant form as x, y, width, height, such as
				// "32, 216, 200, 200"; it also bounds the cover-art scaling in OnMediaChange.
				rcAlbum = (Rectangle)_rectConverter.ConvertFromInvariantString( n.Attributes["rect"].InnerText );
			}
		}
		// <ArtistsName
		else if ( string.Compare( n.Name, "ArtistsName",true ) == 0 )
		{
			_controlForm.ParseTextRect( n, out rcArtistsName, out fontArtist, out colorArtist );
		}
		//  <AlbumName
		else if ( string.Compare( n.Name, "AlbumName",true ) == 0 )
		{
			_controlForm.ParseTextRect( n, out rcAlbumName, out fontAlbum, out colorAlbum );
		}
		//  <TrackName
		else if ( string.Compare( n.Name, "TrackName",true ) == 0 )
		{
			_controlForm.ParseTextRect( n, out rcTrackName, out fontTrack, out colorTrack );
		}
		// HotSpots
		else if ( string.Compare( n.Name, "HotSpots",true ) == 0 )
		{
			// Hotspots go into this form's _hotspots, which is what OnMouseUp dispatches on
			// through their names.
			_controlForm.ParseHotSpots( n, this._hotspots);
		}
		// ButtonDown
		else if ( string.Compare( n.Name, "ButtonDown",true ) == 0 )
		{
			_controlForm.ParseButtonDown( n, this._hotspots);
		}
	}
	SkinChange();
}

public override void OnMusicVolumeChange(object sender, int newvolume)
{
	// Applies the new volume straight to the player without reading the saved settings.
	axWindowsMediaPlayer.settings.volume = newvolume;
}
	}

}
