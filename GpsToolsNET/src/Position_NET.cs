/*
 * Wraps one gtPosition so callers can read and set a location as decimal degrees, radians,
 * degrees-minutes-seconds, formatted text, or northing, easting and zone, along with datum, grid
 * and altitude. Every accessor forwards to the wrapped object and then calls m_check_error, so the
 * error status checked is that of the call just made. The internal constructor shares the
 * gtPosition it is given, while the public one makes its own.
 */
using System;

namespace GpsToolsNET {
	public partial class Position {
		private gtPosition m_gtPosition;

		// Internal functions  ---------------------------------------------------
		internal Position(gtPosition p) {
			m_gtPosition = p;
		}

		// Public functions  -----------------------------------------------------
		public Position() {
			m_gtPosition = new gtPosition(false);
		}	// Position

		public void LatitudeDMS(out short Degrees, 
							 out short Minutes, 
							 out double Seconds, 
							 out string Hemisphere) {
			gtString pString = null;

			// The out parameters must be assigned before they can be passed by ref; the engine
			// then overwrites them and hands back the hemisphere in pString.
			Degrees = 0;
			Minutes = 0;
			Seconds = 0;
			m_gtPosition.GetLatitudeDMS(ref Degrees, 
									   ref Minutes, 
									   ref Seconds, 
									   ref pString);
			Hemisphere = pString.NETGetString();

			m_check_error();
		}	// LatitudeDMS

		public void LongitudeDMS(out short Degrees, 
							  out short Minutes, 
							  out double Seconds, 
							  out string Hemisphere) {
			gtString pString = null;

			Degrees = 0;
			Minutes = 0;
			Seconds = 0;
			m_gtPosition.GetLongitudeDMS(ref Degrees, 
									    ref Minutes, 
									    ref Seconds, 
									    ref pString);
			Hemisphere = pString.NETGetString();

			m_check_error();
		}	// LongitudeDMS

		/// <summary>
		/// frm selects the text format and is passed on to the engine unchanged.
		/// </summary>
		public string LatitudeString(short frm) {
			gtString pString = m_gtPosition.GetLatitudeString(frm);

			m_check_error();

			return pString.NETGetString();
		}	// LatitudeString

		public string LongitudeString(short frm) {
			gtString pString = m_gtPosition.GetLongitudeString(frm);

			m_check_error();

			return pString.NETGetString();
		}	// LongitudeString

		/// <summary>
		/// frm is handed to the engine unchanged, as in SetAltitude.
		/// </summary>
		public double Altitude(short frm) {
			double Altitude = m_gtPosition.GetAltitude(frm);

			m_check_error();

			return Altitude;
		}	// Altitude

		public void SetLatitudeDMS(double Degrees,
								double Minutes,
							    double Seconds,
							    string Hemisphere) {
			// The hemisphere string is wrapped in a new gtString for the engine, while degrees,
			// minutes and seconds go as doubles.
			m_gtPosition.SetLatitudeDMS(Degrees, 
									   Minutes, 
									   Seconds, 
									   new gtString(Hemisphere));

			m_check_error();
		}	// SetLatitudeDMS

		public void SetLongitudeDMS(double Degrees,
								 double Minutes,
							     double Seconds,
							     string Hemisphere) {
			m_gtPosition.SetLongitudeDMS(Degrees, 
									    Minutes, 
									    Seconds, 
									    new gtString(Hemisphere));

			m_check_error();
		}	// SetLongitudeDMS

		public void SetAltitude(double Alt,
							   short frm) {
			m_gtPosition.SetAltitude(Alt,
									frm);

			m_check_error();
		}	// SetAltitude

               /// <summary>
               /// Radians counterpart of Latitude; both read and write the same wrapped position.
               /// </summary>
               public double LatitudeRads {
			get {
				double Value = m_gtPosition.GetLatitudeRads();

				m_check_error();

				return Value;
			}
			set {
				m_gtPosition.SetLatitudeRads(value);

				m_check_error();
			}
		}	// LatitudeRads

		public double LongitudeRads {
			get {
				double Value = m_gtPosition.GetLongitudeRads();

				m_check_error();

				return Value;
			}
			set {
				m_gtPosition.SetLongitudeRads(value);

				m_check_error();
			}
		}	// LongitudeRads

		/// <summary>
		/// Northing, Easting and Zone each go through the engine separately, and each is checked on
		/// its own.
		/// </summary>
		public double Northing {
			get {
				double Value = m_gtPosition.GetNorthing();

				m_check_error();

				return Value;
			}
			set {
				m_gtPosition.SetNorthing(value);

				m_check_error();
			}
		}	// Northing

		public double Easting {
			get {
				double Value = m_gtPosition.GetEasting();

				m_check_error();

				return Value;
			}
			set {
				m_gtPosition.SetEasting(value);

				m_check_error();
			}
		}	// Easting

		public string Zone {
			get {
				gtString pString = m_gtPosition.GetZoneStr();

				m_check_error();

				return pString.NETGetString();
			}
			set {
				// Convert.ToInt16 turns the zone text into a number before the engine sees it:
				// "32" sets zone 32, text that is not a whole number throws FormatException, and
				// null gives 0.
				m_gtPosition.SetZoneInt(Convert.ToInt16(value));

				m_check_error();
			}
		}	// Zone

		public short Datum {
			get {
				short Value = m_gtPosition.GetDatum();

				m_check_error();

				return Value;
			}
			set {
				m_gtPosition.SetDatum(value);

				m_check_error();
			}
		}	// Datum

		public short Grid {
			get {
				short Value = m_gtPosition.GetGrid();

				m_check_error();

				return Value;
			}
			set {
				m_gtPosition.SetGrid(value);

				m_check_error();
			}
		}	// Grid

		/// <summary>
		/// Decimal degrees; LatitudeDMS and LatitudeRads give the same position in other forms.
		/// </summary>
		public double Latitude {
			get {
				double Value = m_gtPosition.GetLatitudeDecDeg();

				m_check_error();

				return Value;
			}
			set {
				m_gtPosition.SetLatitudeDecDeg(value);

				m_check_error();
			}
		}	// Latitude

		public double Longitude {
			get {
				double Value = m_gtPosition.GetLongitudeDecDeg();

				m_check_error();

				return Value;
			}
			set {
				m_gtPosition.SetLongitudeDecDeg(value);

				m_check_error();
			}
		}	// Longitude
	}
}
