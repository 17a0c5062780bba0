using System.Runtime.Serialization;
using AutoTouchDLL;
using Xunit;

namespace AutoTouch.Tests.Sound
{
	/// <summary>
	/// The volume hotspots call ControllingForm.VolumeUp/VolumeDown, which step the speakers line
	/// through SoundPlayer and the winmm stand-in. Constructing the hub loads the settings and the
	/// skin, so these run VolumeUp/VolumeDown on a hub with only its SoundPlayer set. The mixer
	/// holds one speakers level for the whole process, and only this class touches it.
	/// </summary>
	public class VolumeTests
	{
		private readonly SoundPlayer _sound = new SoundPlayer();
		private readonly ControllingForm _hub;

		public VolumeTests()
		{
			_hub = (ControllingForm) FormatterServices.GetUninitializedObject(typeof(ControllingForm));
			System.GC.SuppressFinalize(_hub);
			typeof(ControllingForm).GetField("_soundplayer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.SetValue(_hub, _sound);
		}

		[Theory]
		[InlineData(true, 100, false, 105)]
		[InlineData(true, 0, true, 5)]
		[InlineData(true, 249, false, 254)]
		[InlineData(true, 250, true, 250)]
		[InlineData(true, 255, false, 255)]
		[InlineData(false, 100, true, 95)]
		[InlineData(false, 6, false, 1)]
		[InlineData(false, 5, true, 5)]
		[InlineData(false, 0, false, 0)]
		public void VolumeButtonsStepTheSpeakersByFiveWithinTheLimitsAndKeepMute(bool up, byte start, bool mute, byte expected)
		{
			_sound.SetVolume(SoundPlayer.ComponentType.DST_SPEAKERS, start, mute);

			if (up)
				_hub.VolumeUp();
			else
				_hub.VolumeDown();

			byte volume = 0;
			bool muted = !mute;
			_sound.GetVolume(SoundPlayer.ComponentType.DST_SPEAKERS, ref volume, ref muted);
			Assert.Equal(expected, volume);
			Assert.Equal(mute, muted);
		}

		[Theory]
		[InlineData(1, 0u, 65535u, 257u)]
		[InlineData(255, 0u, 65535u, 65535u)]
		[InlineData(0, 1000u, 3550u, 1000u)]
		[InlineData(128, 1000u, 3550u, 2280u)]
		[InlineData(255, 1000u, 3550u, 3550u)]
		[InlineData(1, 0u, 1000u, 4u)]
		[InlineData(7, 0u, 1000u, 27u)]
		public void TheByteScaleSpansTheControlsMinimumToMaximum(byte volume, uint minimum, uint maximum, uint value)
		{
			Assert.Equal(value, SoundPlayer.FromByte(volume, minimum, maximum));
			Assert.Equal(volume, SoundPlayer.ToByte(value, minimum, maximum));
		}
	}
}
