/*
 * Groups skin, night skin, map rotation, speech, navigation and music volume, and cursor hiding
 * settings into one serializable value.
 */
using System;
using System.Windows.Forms;

namespace AutoTouchDLL
{
	[Serializable]
	internal struct SettingsData
	{
		internal string strSkin;
		internal bool bMapRotation;
		internal bool bSpeaking;
		internal byte volNavigation;
		internal byte volMusic;
		internal bool bHideCursor;
		internal string strNightSkin;
	}
} // namespace AutoTouchDLL
