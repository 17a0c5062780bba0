// Stand-in for the Windows Media Player control on this machine: a hidden control that keeps the
// queue, the current item, the play state and the settings, and plays no sound.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WMPLib;

namespace AxWMPLib
{
	public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);
	public delegate void _WMPOCXEvents_MediaChangeEventHandler(object sender, _WMPOCXEvents_MediaChangeEvent e);

	public class _WMPOCXEvents_PlayStateChangeEvent
	{
		public int newState;
		public _WMPOCXEvents_PlayStateChangeEvent(int newState) { this.newState = newState; }
	}

	public class _WMPOCXEvents_MediaChangeEvent
	{
	}

	public class AxWindowsMediaPlayer : Control, ISupportInitialize, IWMPControls
	{
		readonly Settings _settings = new Settings();
		readonly Library _library = new Library();
		readonly Playlist _queue = new Playlist("");
		readonly Random _random = new Random();
		int _current = -1;
		WMPPlayState _state = WMPPlayState.wmppsUndefined;

		public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
		public event _WMPOCXEvents_MediaChangeEventHandler MediaChange;

		public AxWindowsMediaPlayer()
		{
			_queue.Changed = OnQueueChanged;
		}

		public void BeginInit() { }
		public void EndInit() { }

		/// <summary>Kept and unused; null is accepted.</summary>
		public AxHost.State OcxState { get; set; }

		public IWMPSettings settings { get { return _settings; } }
		public IWMPMediaCollection mediaCollection { get { return _library; } }
		public IWMPPlaylistCollection playlistCollection { get { return _library; } }
		public IWMPControls Ctlcontrols { get { return this; } }
		public WMPPlayState playState { get { return _state; } }
		public IWMPMedia currentMedia { get { return _current < 0 ? null : _queue[_current]; } }

		/// <summary>The queue. Setting it copies the given playlist's items in, in place of the old ones.</summary>
		public IWMPPlaylist currentPlaylist
		{
			get { return _queue; }
			set
			{
				if (value == _queue)
					return;
				_queue.Items.Clear();
				for (int i = 0; value != null && i < value.count; i++)
					_queue.Items.Add(value[i]);
				_current = -1;
				OnQueueChanged();
			}
		}

		// An emptied queue has no current item and stops; a first item in a queue becomes current,
		// ready to play unless playback is already running.
		void OnQueueChanged()
		{
			if (_queue.count == 0)
			{
				_current = -1;
				if (_state == WMPPlayState.wmppsPlaying || _state == WMPPlayState.wmppsPaused)
					SetState(WMPPlayState.wmppsStopped);
			}
			else if (_current < 0)
			{
				SetCurrent(0);
				if (_state != WMPPlayState.wmppsPlaying)
					SetState(WMPPlayState.wmppsReady);
			}
		}

		void SetCurrent(int index)
		{
			_current = index;
			if (MediaChange != null)
				MediaChange(this, new _WMPOCXEvents_MediaChangeEvent());
		}

		void SetState(WMPPlayState state)
		{
			if (_state == state)
				return;
			_state = state;
			if (PlayStateChange != null)
				PlayStateChange(this, new _WMPOCXEvents_PlayStateChangeEvent((int) state));
		}

		void IWMPControls.play()
		{
			if (_current >= 0)
				SetState(WMPPlayState.wmppsPlaying);
		}

		void IWMPControls.pause()
		{
			if (_state == WMPPlayState.wmppsPlaying)
				SetState(WMPPlayState.wmppsPaused);
		}

		void IWMPControls.stop()
		{
			if (_current >= 0)
				SetState(WMPPlayState.wmppsStopped);
		}

		// Next and previous wrap round the queue and keep the play state; with shuffle on, next
		// takes another item at random.
		void IWMPControls.next()
		{
			int n = _queue.count;
			if (n == 0)
				return;
			int index = (_current + 1) % n;
			if (_settings.getMode("shuffle") && n > 1)
			{
				do { index = _random.Next(n); } while (index == _current);
			}
			SetCurrent(index);
		}

		void IWMPControls.previous()
		{
			int n = _queue.count;
			if (n > 0)
				SetCurrent((_current - 1 + n) % n);
		}
	}
}
