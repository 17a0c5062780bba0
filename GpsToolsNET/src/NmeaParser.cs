namespace GpsToolsNET {
    using System.Windows.Forms;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    #region Delegates:

    public delegate void GGA(NmeaGGA msg);

    public delegate void GLL(NmeaGLL msg);

    public delegate void Generic(NmeaSentence msg);

    public delegate void OnComStatus(ComStatus msg);

    public delegate void OnGpsFix(GpsFix msg);

    public delegate void OnMovement(Movement msg);

    public delegate void OnQuality(Quality msg);

    public delegate void OnSatellites(Satellites msg);

    public delegate void RMC(NmeaRMC msg);

    #endregion

    #region Event Delegates:

    internal delegate void fpGGA(gtNmeaSentence m);

    internal delegate void fpGLL(gtNmeaSentence m);

    internal delegate void fpGeneric(gtNmeaSentence m);

    internal delegate void fpComStatus(gtComStatus s);

    internal delegate void fpGpsFix(gtGpsFix f);

    internal delegate void fpMovement(gtMovement m);

    internal delegate void fpQuality(gtQuality q);

    internal delegate void fpRMC(gtNmeaSentence m);

    internal delegate void fpSatellites(gtSatellites s);

    #endregion

    public partial class NmeaParser : Control {
        #region Event Types:

        internal const short GTEC_NMEA_EVENT_GENERIC = 1;
        internal const short GTEC_NMEA_EVENT_GGA = 2;
        internal const short GTEC_NMEA_EVENT_GLL = 3;
        internal const short GTEC_NMEA_EVENT_RMC = 4;
        internal const short GTEC_NMEA_EVENT_GPSFIX = 5;
        internal const short GTEC_NMEA_EVENT_SATELLITES = 6;
        internal const short GTEC_NMEA_EVENT_MOVEMENT = 7;
        internal const short GTEC_NMEA_EVENT_QUALITY = 8;
        internal const short GTEC_NMEA_EVENT_COM_STATUS = 9;

        #endregion

        #region Events:

        public event Generic Generic;

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_Generic(NmeaSentence msg)
        {
          
            // Testing for null first means an event with no subscribers is skipped rather than
            // throwing NullReferenceException.
            if (Generic != null)
                Generic(msg);
        }

        public event GGA GGA;

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_GGA(NmeaGGA msg)
        {
          
            if (GGA != null)
                GGA(msg);
        }

        public event GLL GLL;

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_GLL(NmeaGLL msg)
        {
          
            if (GLL != null)
                GLL(msg);
        }

        public event RMC RMC;

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_RMC(NmeaRMC msg)
        {
          
            if (RMC != null)
                RMC(msg);
        }

        public event OnGpsFix OnGpsFix;

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_OnGpsFix(GpsFix f)
        {
          
            if (OnGpsFix != null)
                OnGpsFix(f);
        }

        public event OnSatellites OnSatellites;

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_OnSatellites(Satellites s)
        {
          
            if (OnSatellites != null)
                OnSatellites(s);
        }

        public event OnMovement OnMovement;

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_OnMovement(Movement m)
        {
          
            if (OnMovement != null)
                OnMovement(m);
        }

        public event OnQuality OnQuality;

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_OnQuality(Quality q)
        {
          
            if (OnQuality != null)
                OnQuality(q);
        }

        public event OnComStatus OnComStatus;

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void raise_OnComStatus(ComStatus s)
        {
          
            if (OnComStatus != null)
                OnComStatus(s);
        }

        #endregion
        #region Methods:

        /// <summary>
        /// Parses an NMEA sentence manually.
        /// </summary>
        public void Parse(string Sentence)
        {

            // Every public entry point checks disposal first, so no call reaches m_pEngine after
            // Dispose has set it to null.
            m_check_disposed();
         
            /**
             * Make sure the was shut_down has been reset in case
             * the Engine is being used manually after the control
             * has stopped sending events.
             */
            m_shutting_down = false;

            // Parsing runs synchronously on the caller's thread, yet any events it produces still
            // arrive later through BeginInvoke and DoEvent.
            m_pEngine.Parse(new gtString(Sentence));
            // Errors are read back from the engine straight after each call; the check has to stay
            // directly after the engine call it covers.
            m_check_err();
        }

        /// <summary>
        /// Returns the Gps Fix of the requested fix type within the given
        /// timeout, or null if no fix is available.
        /// </summary>
        public GpsFix GetGpsFix(int Timeout, short FixType)
        {

            m_check_disposed();

            // Timeout and FixType go to the engine unchanged; a null return means no fix was
            // available and is passed on as null rather than as an error.
            gtGpsFix Fix = m_pEngine.GetGpsFix(Timeout, FixType);
           
            m_check_err();
           
            // The engine object is wrapped in a new public GpsFix on each call, so callers never
            // hold the internal gtGpsFix.
            if (Fix != null)
                return new GpsFix(Fix);
            else
                return null;
        }

        /// <summary>
        /// Returns satellite information.
        /// </summary>
        public Satellites GetSatellites(int Timeout)
        {

            m_check_disposed();

            gtSatellites Sats = m_pEngine.GetSatellites(Timeout);
            
            m_check_err();
            
            if (Sats != null)
                return new Satellites(Sats);
            else
                return null;
        }

        /// <summary>
        /// Returns movement information.
        /// </summary>
        public Movement GetMovement(int Timeout)
        {

            m_check_disposed();

            gtMovement M = m_pEngine.GetMovement(Timeout);
           
            m_check_err();
           
            if (M != null)
                return new Movement(M);
            else
                return null;
        }

        /// <summary>
        /// Returns quality information.
        /// </summary>
        public Quality GetQuality(int Timeout)
        {
      
            m_check_disposed();
            gtQuality Q = m_pEngine.GetQuality(Timeout);
        
            m_check_err();
        
            if (Q != null)
                return new Quality(Q);
            else
                return null;
        }

        /// <summary>Returns COM status information.</summary>
        public ComStatus GetComStatus()
        {
            gtComStatus S;

            m_check_disposed();

            S = m_pEngine.GetComStatus();
        
            m_check_err();

            // Unlike the Get methods that take a timeout, this one has no null test and always
            // wraps whatever the engine returns.
            return new ComStatus(S);
        }

        /// <summary>
        /// Controls whether the COM port is opened and closed.  When set
        /// to true, the port is opened, and when set to false, the port is
        /// closed.
        /// </summary>
        public bool PortEnabled
        {
          
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_check_disposed();

                // The flag is set before the port changes state, so closing the port stops DoEvent
                // from raising events that were already queued.
                m_shutting_down = !value;
                // The value is marshalled as a one-byte boolean through the U1 attribute above.
                m_pEngine.SetPortEnabled(value);
                m_check_err();
            }
        }

        /// <summary>
        /// Controls the COM port's baud rate.
        /// </summary>
        public int BaudRate
        {
            set
            {
                m_check_disposed();

                // The value goes to the engine unchecked; any range error comes back through
                // m_check_err.
                m_pEngine.SetBaudRate(value);
                m_check_err();
            }
        }

        /// <summary>Controls the COM port to use.</summary>
        public short ComPort
        {
            set
            {
                m_check_disposed();

                m_pEngine.SetComPort(value);
                m_check_err();
            }
        }

        /// <summary>
        /// This property defines the GPS datum to use when parsing.
        /// </summary>
        public short GpsDatum
        {
            set
            {
                m_check_disposed();

                m_pEngine.SetGpsDatum(value);
                m_check_err();
            }
        }

        /// <summary>
        /// Controls whether the Generic event also occurs when specific
        /// events occur.
        /// </summary>
        public bool AllEventsGeneric
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_check_disposed();

                m_pEngine.SetAllEventsGeneric(value);
                m_check_err();
            }
        }

        /// <summary>
        /// When set to true this property causes all events to be suppressed.
        /// </summary>
        public bool NoEvents
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_check_disposed();

                m_pEngine.SetNoEvents(value);
                m_check_err();
            }
        }

        #endregion

        /// <summary>
        /// This method will attempt to write a NMEA sentence to the
        /// Gps device through the specified COM port.  Note that
        /// method internally handles transforming a string into
        /// the correct format required by the engine.
        /// </summary>
        /// <param name="Data">
        /// Data is the NMEA sentence string that you wish to
        /// write to the Gps device.
        /// </param>
        public void WriteData(string Data)
        {

            m_check_disposed();

            m_pEngine.WriteData(new gtString(Data));

            m_check_err();
        }

        #region Callback Method Handlers:

        /// <summary>
        /// Handles the engine's generic sentence callback and routes
        /// it onto the main thread.
        /// </summary>
        internal void CallbackGeneric(gtNmeaSentence m)
        {


            /*
             * Only route callback to adapter function if a client
             * delegate has been registered for the specific event.
             */

            if (this.Generic != null) {
                // A fresh wrapper is made per callback so each queued post carries its own data
                // and never overwrites an event still waiting to run.
                gtCallbackWrapper Wrapper =
                new gtCallbackWrapper(this);

                Wrapper.EventType = GTEC_NMEA_EVENT_GENERIC;
                Wrapper.pSentence = m;

                /*
                 * Change the call back onto the main thread.
                 */

                this.BeginInvoke(new
                 EventHandler(Wrapper.ChangeToMainThread));
                }
        }

        /// <summary>
        /// Handles the engine's GGA sentence callback and routes
        /// it onto the main thread.
        /// </summary>
        internal void CallbackGGA(gtNmeaSentence m)
        {


            /*
             * Only route callback to adapter function if a client
             * delegate has been registered for the specific event.
             */

            if (this.GGA != null) {
                gtCallbackWrapper Wrapper =
                new gtCallbackWrapper(this);

                Wrapper.EventType = GTEC_NMEA_EVENT_GGA;
                Wrapper.pSentence = m;

                /*
                 * Change the call back onto the main thread.
                 */

                this.BeginInvoke(new
                 EventHandler(Wrapper.ChangeToMainThread));
                }
        }

        /// <summary>
        /// Handles the engine's GLL sentence callback and routes
        /// it onto the main thread.
        /// </summary>
        internal void CallbackGLL(gtNmeaSentence m)
        {


            /*
             * Only route callback to adapter function if a client
             * delegate has been registered for the specific event.
             */

            if (this.GLL != null) {
                gtCallbackWrapper Wrapper =
                new gtCallbackWrapper(this);

                Wrapper.EventType = GTEC_NMEA_EVENT_GLL;
                Wrapper.pSentence = m;

                /*
                 * Change the call back onto the main thread.
                 */

                this.BeginInvoke(new
                 EventHandler(Wrapper.ChangeToMainThread));
                }
        }

        /// <summary>
        /// Handles the engine's RMC sentence callback and routes
        /// it onto the main thread.
        /// </summary>
        internal void CallbackRMC(gtNmeaSentence m)
        {


            /*
             * Only route callback to adapter function if a client
             * delegate has been registered for the specific event.
             */

            if (this.RMC != null) {
                gtCallbackWrapper Wrapper =
                new gtCallbackWrapper(this);

                Wrapper.EventType = GTEC_NMEA_EVENT_RMC;
                Wrapper.pSentence = m;

                /*
                 * Change the call back onto the main thread.
                 */

                this.BeginInvoke(new
                 EventHandler(Wrapper.ChangeToMainThread));
                }
        }

        /// <summary>
        /// Handles the engine's Gps Fix callback and routes
        /// it onto the main thread.
        /// </summary>
        internal void CallbackGpsFix(gtGpsFix f)
        {
	

            /*
             * Only route callback to adapter function if a client
             * delegate has been registered for the specific event.
             */

            if (this.OnGpsFix != null) {
                gtCallbackWrapper Wrapper =
                new gtCallbackWrapper(this);

                Wrapper.EventType = GTEC_NMEA_EVENT_GPSFIX;
                Wrapper.pGpsFix = f;

                /*
                 * Change the call back onto the main thread.
                 */

                this.BeginInvoke(new
                 EventHandler(Wrapper.ChangeToMainThread));
                }
        }

        /// <summary>
        /// Handles the engine's satellites callback and routes
        /// it onto the main thread.
        /// </summary>
        internal void CallbackSatellites(gtSatellites s)
        {

            /*
             * Only route callback to adapter function if a client
             * delegate has been registered for the specific event.
             */

            if (this.OnSatellites != null) {
                gtCallbackWrapper Wrapper =
                new gtCallbackWrapper(this);

                Wrapper.EventType = GTEC_NMEA_EVENT_SATELLITES;
                Wrapper.pSatellites = s;

                /*
                 * Change the call back onto the main thread.
                 */

                this.BeginInvoke(new
                 EventHandler(Wrapper.ChangeToMainThread));
                }
        }

        /// <summary>
        /// Handles the engine's movement callback and routes
        /// it onto the main thread.
        /// </summary>
        internal void CallbackMovement(gtMovement m)
        {


            /*
             * Only route callback to adapter function if a client
             * delegate has been registered for the specific event.
             */

            if (this.OnMovement != null) {
                gtCallbackWrapper Wrapper =
                new gtCallbackWrapper(this);

                Wrapper.EventType = GTEC_NMEA_EVENT_MOVEMENT;
                Wrapper.pMovement = m;

                /*
                 * Change the call back onto the main thread.
                 */

                this.BeginInvoke(new
                 EventHandler(Wrapper.ChangeToMainThread));
                }
        }

        /// <summary>
        /// Handles the engine's quality callback and routes
        /// it onto the main thread.
        /// </summary>
        internal void CallbackQuality(gtQuality q)
        {


            /*
             * Only route callback to adapter function if a client
             * delegate has been registered for the specific event.
             */

            if (this.OnQuality != null) {
                gtCallbackWrapper Wrapper =
                new gtCallbackWrapper(this);

                Wrapper.EventType = GTEC_NMEA_EVENT_QUALITY;
                Wrapper.pQuality = q;

                /*
                 * Change the call back onto the main thread.
                 */

                BeginInvoke(new
                 EventHandler(Wrapper.ChangeToMainThread));
                }
        }

        /// <summary>
        /// Handles the engine's COM status callback and routes
        /// it onto the main thread.
        /// </summary>
        internal void CallbackComStatus(gtComStatus s)
        {

            /*
             * Only route callback to adapter function if a client
             * delegate has been registered for the specific event.
             */

            if (this.OnComStatus != null) {
                gtCallbackWrapper Wrapper =
                new gtCallbackWrapper(this);

                Wrapper.EventType = GTEC_NMEA_EVENT_COM_STATUS;
                Wrapper.pComStatus = s;

                /*
                 * Change the call back onto the main thread.
                 */

                this.BeginInvoke(new
                 EventHandler(Wrapper.ChangeToMainThread));
            }
        }

        /// <summary>
        /// This is the method that handles all callbacks once the invoke
        /// call has been made.  The callbacks are then re-routed to
        /// the correct handlers.  This prevents cross-thread corruption
        /// of the API or any Windows Forms components being used.
        /// </summary>
        internal void DoEvent(gtCallbackWrapper Arg)
        {

            // Events queued before shutdown or port closure are dropped here, on the UI thread,
            // rather than being raised after the port is off.
            if (!this.m_shutting_down) {

                switch (Arg.EventType) {
                    case GTEC_NMEA_EVENT_GENERIC:
                        this.raise_Generic(new NmeaSentence(Arg.pSentence));
                        break;
                    case GTEC_NMEA_EVENT_GGA:
                        // GGA, GLL and RMC are decoded here on the UI thread using the datum
                        // current at dispatch time, not the datum when the sentence arrived.
                        this.raise_GGA(new NmeaGGA(new gtNmeaGGA(Arg.pSentence,
                            this.m_pEngine.GetGpsDatum())));
                        break;
                    case GTEC_NMEA_EVENT_GLL:
                        this.raise_GLL(new NmeaGLL(new gtNmeaGLL(Arg.pSentence,
                            this.m_pEngine.GetGpsDatum())));
                        break;
                    case GTEC_NMEA_EVENT_RMC:
                        this.raise_RMC(new NmeaRMC(new gtNmeaRMC(Arg.pSentence,
                            this.m_pEngine.GetGpsDatum())));
                        break;
                    case GTEC_NMEA_EVENT_GPSFIX:
                        this.raise_OnGpsFix(new GpsFix(Arg.pGpsFix));
                        break;
                    case GTEC_NMEA_EVENT_SATELLITES:
                        this.raise_OnSatellites(new Satellites(Arg.pSatellites));
                        break;
                    case GTEC_NMEA_EVENT_MOVEMENT:
                        this.raise_OnMovement(new Movement(Arg.pMovement));
                        break;
                    case GTEC_NMEA_EVENT_QUALITY:
                        this.raise_OnQuality(new Quality(Arg.pQuality));
                        break;
                    case GTEC_NMEA_EVENT_COM_STATUS:
                        this.raise_OnComStatus(new ComStatus(Arg.pComStatus));
                        break;
                };
            }
        }

        #endregion

        #region Overrides:

        protected override void OnPaint(PaintEventArgs e)
        {

        }

        /// <summary>
        /// Overridden from the base class to suppress background painting.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
      
        }

        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (!m_disposed) {
                // The port is closed and the engine released only once, guarded by m_disposed,
                // because Dispose can be called more than once.
                // This runs before the null test below, so m_pEngine is assumed non-null whenever
                // m_disposed is false.
                this.m_pEngine.SetPortEnabled(false);

                if (m_pEngine != null) {
                    // The engine is reference counted; it is destroyed only when this release
                    // drops the count to zero, and the field is cleared in either case.
                    if ((m_pEngine.Release()) == 0)
                        m_pEngine.Destroy();
                    m_pEngine = null;
                }
                // The handle goes only after the engine thread has ended, so no BeginInvoke of
                // that thread finds it destroyed.
                base.Dispose(disposing);
            }
            this.m_disposed = true;
        }
        #endregion
        private gtEngine m_pEngine;
        /// <summary>Stores the shutting down state for the control.</summary>
        private bool m_shutting_down;
        private bool m_disposed;
    };
}
