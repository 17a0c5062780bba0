// Stand-in for the SAPI voice on this machine: these machines have no speaker, so the text goes to
// espeak-ng at the volume set, and the speech is written to SpVoice.wav in the temp folder.
using System;
using System.Diagnostics;
using System.IO;

namespace SpeechLib
{
	public interface ISpVoice
	{
		void Speak(string pwcs, uint dwFlags, out uint pulStreamNumber);

		void SetVolume(ushort usVolume);
	}

	public class SpVoiceClass : ISpVoice
	{
		private ushort _volume = 100;
		private uint _streams;

		/// <summary>Volume 0-100 as the voice takes it; espeak-ng's amplitude 100 is its normal level.</summary>
		public void SetVolume(ushort usVolume)
		{
			_volume = Math.Min(usVolume, (ushort)100);
		}

		/// <summary>Speaks the text, and returns when it has been spoken.</summary>
		public void Speak(string pwcs, uint dwFlags, out uint pulStreamNumber)
		{
			string wav = Path.Combine(Path.GetTempPath(), "SpVoice.wav");
			ProcessStartInfo start = new ProcessStartInfo("espeak-ng", "-a " + _volume + " -w \"" + wav + "\" --stdin");
			start.UseShellExecute = false;
			start.RedirectStandardInput = true;
			using (Process espeak = Process.Start(start))
			{
				espeak.StandardInput.Write(pwcs);
				espeak.StandardInput.Close();
				espeak.WaitForExit();
				if (espeak.ExitCode != 0)
					throw new InvalidOperationException("espeak-ng failed with exit code " + espeak.ExitCode);
			}
			pulStreamNumber = ++_streams;
		}
	}
}
