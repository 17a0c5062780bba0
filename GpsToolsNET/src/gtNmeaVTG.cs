namespace GpsToolsNET {
    using System.Runtime.InteropServices;

    internal class gtNmeaVTG : gtObject {
        /// <summary>
        /// This method will transform the ground speed of this track
        /// into the requested units.
        /// </summary>
        public unsafe double GetGroundSpeed(short frm)
        {
            // An out-of-range frm sets the error state and returns 0, so a result of 0 cannot tell
            // a stopped receiver from a bad argument; callers must check the error.
            const int InvalidArgument = 10003;
            this.m_clear_err();

            /*
             * Validate parameter.
             */

            if ((frm > 3) || (frm < 0)) {
                this.m_err_num = InvalidArgument;
                this.m_err_desc = Module.ERRMSG_INVALID_ARGUMENT;
                return 0;
            }
            double speed = 0;
            switch (frm) {
                case 0:
                    speed = this.m_ground_speed;
                    break;
                case 1:
                    // The factors suggest m_ground_speed is stored in knots; for example, 10 knots
                    // gives about 5.144 for case 1, 18.52 for case 2 and 11.508 for case 3.
                    speed = this.m_ground_speed * 0.51444341959472;
                    break;
                case 2:
                    speed = this.m_ground_speed * 1.85199631054099;
                    break;
                case 3:
                    speed = this.m_ground_speed * 1.1507771555;
                    break;
            }
            return speed;
        }

        /// <summary>
        /// This method will return the heading in degrees.
        /// </summary>
        public double GetHeading()
        {
            // Each getter clears the error first, so an error left by an earlier call does not
            // stay attached to this one.
            this.m_clear_err();

            return this.m_Heading;
        }

        /// <summary>
        /// This method will return the magnetic variation in degrees.
        /// </summary>
        public double GetMagneticVariation()
        {
            this.m_clear_err();

            return this.m_MagneticVariation;
        }

        /// <summary>
        /// This method will return whether the data came from a valid source.
        /// </summary>
        public bool GetValid()
        {
            this.m_clear_err();

            return this.m_Valid;
        }

        /// <summary> This data member stores the horz ground speed of the track.</summary>
        private double m_ground_speed;
        /// <summary>
        /// This data member stores the actual heading of the
        /// recevier in degrees.
        /// </summary>
        private double m_Heading;
        /// <summary> This data member stores the magnetic variation in degrees.</summary>
        private double m_MagneticVariation;
        /// <summary>
        /// This flag indicates whether the data returned from the Gps
        /// device came from a valid source.  If the Gps was still
        /// attempting to get a fix when the sentence was received then
        /// this member is set to false.
        /// </summary>
        private bool m_Valid;
    };
}
