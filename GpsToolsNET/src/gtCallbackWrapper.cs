/*
 * Carries one engine callback's event code and payload across threads: BeginInvoke runs
 * ChangeToMainThread on the control's thread, which passes this wrapper to NmeaParser.DoEvent for
 * dispatch.
 */
namespace GpsToolsNET {
    using System;

    internal class gtCallbackWrapper {
        /// <summary>
        /// A GTEC_NMEA_EVENT code; DoEvent chooses which payload field to read from it.
        /// </summary>
        public short EventType;
        public gtNmeaSentence pSentence;
        public gtNmeaGLL pNmeaGLL;
        public gtNmeaGGA pNmeaGGA;
        public gtNmeaRMC pNmeaRMC;
        public gtGpsFix pGpsFix;
        public gtSatellites pSatellites;
        public gtMovement pMovement;
        public gtQuality pQuality;
        public gtComStatus pComStatus;

        public gtCallbackWrapper(NmeaParser p_parent)
        {
            pParent = p_parent;
        }

        public void ChangeToMainThread(object sender, EventArgs ea)
        {
            pParent.DoEvent(this);
        }

        private NmeaParser pParent = null;
    };
}
