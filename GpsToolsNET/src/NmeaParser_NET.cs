namespace GpsToolsNET {
    using System;

    public partial class NmeaParser {
        /// <summary>
        /// Makes the engine (port 0 and baud 0 for auto-detect, events on, WGS 84) and joins its
        /// callbacks to this control's handlers, which raise the events on the thread that owns
        /// the control.
        /// </summary>
        public NmeaParser()
        {
            m_pEngine = new gtEngine();
            m_pEngine.CallbackGeneric = new fpGeneric(this.CallbackGeneric);
            m_pEngine.CallbackGGA = new fpGGA(this.CallbackGGA);
            m_pEngine.CallbackGLL = new fpGLL(this.CallbackGLL);
            m_pEngine.CallbackRMC = new fpRMC(this.CallbackRMC);
            m_pEngine.CallbackGpsFix = new fpGpsFix(this.CallbackGpsFix);
            m_pEngine.CallbackMovement = new fpMovement(this.CallbackMovement);
            m_pEngine.CallbackSatellites = new fpSatellites(this.CallbackSatellites);
            m_pEngine.CallbackQuality = new fpQuality(this.CallbackQuality);
            m_pEngine.CallbackComStatus = new fpComStatus(this.CallbackComStatus);
            m_shutting_down = false;
            m_disposed = false;
        }

        private void m_check_disposed()
        {
            if (m_disposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        /// <summary>
        /// Throws the engine's error text when its last call failed.
        /// </summary>
        private unsafe void m_check_err()
        {
            if (m_pEngine.GetErrNum() != 0)
                throw new Exception(new string(m_pEngine.GetErrDesc()));
        }
    }
}
