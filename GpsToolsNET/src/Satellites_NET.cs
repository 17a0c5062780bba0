using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET {
	internal class gtSatellite : gtObject {
		public gtSatellite(Int16 id, Int16 elevation, Int16 azimuth, Int16 snr) {
			m_ID = id;
			m_Elevation = elevation;
			m_Azimuth = azimuth;
			m_SNR = snr;
		}	// gtSatellite

		// -------------------------
		// General functions
		// -------------------------
		public Int16 GetID() {
			m_clear_err();

			return m_ID;
		}

		public Int16 GetElevation() {
			m_clear_err();

			return m_Elevation;
		}

		public Int16 GetAzimuth() {
			m_clear_err();

			return m_Azimuth;
		}

		public Int16 GetSNR() {
			m_clear_err();

			return m_SNR;
		}

		// Private stuff --------------------------------------------
		private Int16 m_ID;
		private Int16 m_Elevation;
		private Int16 m_Azimuth;
		private Int16 m_SNR;
	}	// gtSatellite

	internal class gtSatellites : gtObject {
		/// <summary>
		/// An empty list of up to 12 satellites, waiting for GSV message 1.
		/// </summary>
		public gtSatellites() {
			m_id = new Int16[12];
			m_azimuth = new Int16[12];
			m_snr = new Int16[12];
			m_elevation = new Int16[12];
			m_cleanup();
		}	// gtSatellites

		public gtSatellites(gtSatellites satellites) {
			m_id = (Int16[]) satellites.m_id.Clone();
			m_azimuth = (Int16[]) satellites.m_azimuth.Clone();
			m_snr = (Int16[]) satellites.m_snr.Clone();
			m_elevation = (Int16[]) satellites.m_elevation.Clone();
			m_next_message = satellites.m_next_message;
			m_satellite_inx = satellites.m_satellite_inx;
			m_sat_count = satellites.m_sat_count;
			m_built = satellites.m_built;
		}	// gtSatellites

		// -------------------------
		// General functions
		// -------------------------
		public unsafe gtSatellite Item(Int16 inx) {
			m_clear_err();

			// Index is 1-based, from 1 up to both 12 and the reported count; anything else sets
			// error 10004 and returns null.
			if (inx < 1 || inx > 12 || inx > m_sat_count) {
				m_err_desc = Module.ERRMSG_OUT_OF_BOUNDS;
				m_err_num = 10004;
				return null;
			}
			inx--;
			// Each call builds a new satellite object from the arrays.
			return new gtSatellite(m_id[inx], m_elevation[inx], m_azimuth[inx], m_snr[inx]);
		}	// Item

		public Int16 GetCount() {
			m_clear_err();

			return m_sat_count;
		}	// GetCount

		// -------------------------
		// Private interface
		// -------------------------
		private void m_cleanup() {
			// Resets all 12 slots and restarts the sequence at message 1.
			for (uint i = 0; i < 12; i++) {
				m_azimuth[i] = 0;
				m_id[i] = 0;
				m_snr[i] = 0;
				m_elevation[i] = 0;
			}
			m_next_message = 1;
			m_satellite_inx = 0;
			m_sat_count = 0;
		}	// m_cleanup

		private Int16 m_field_short(gtNmeaSentence p_sentence, Int16 inx) {
			gtString pField = p_sentence.GetField(inx);
			// An absent field reads as 0.
			if (pField == null)
				return 0;

			return pField.ToShort();
		}	// m_field_short

		// -------------------------
		// NMEA sentence functions
		// -------------------------
		public bool Build(gtNmeaSentence p_sentence) {
			Int16 i;
		
			// Contains the next sentence been received
			// the one that is indicated as current ?
			if (m_field_short(p_sentence, 2) != m_next_message) {
				m_cleanup();
				return false;
			}
			
			// Field 3 is the satellite total; it is overwritten by every message in the sequence.
			m_sat_count = (sbyte) (m_field_short(p_sentence, 3));
			
			// Write all the satllites
			Int16 field_count = (p_sentence.GetCount());
			// Fields come in groups of four: ID, elevation, azimuth and SNR.
			for (i = 4; i < field_count; i++) {
				// The maximum has been reached.
				if (m_satellite_inx >= 12) {
					m_cleanup();
					return false;
				}

				// Write the data
				m_id[m_satellite_inx] = m_field_short(p_sentence, i);
				i++;
				m_elevation[m_satellite_inx] = m_field_short(p_sentence, i);
				i++;
				m_azimuth[m_satellite_inx] = m_field_short(p_sentence, i);
				i++;
				m_snr[m_satellite_inx] = m_field_short(p_sentence, i);

				// incrementt the internal pointer
				// and make the index valid again.
				m_satellite_inx++;
			}

			// Final sentence. The list stays readable, and the next cycle starts again at message 1
			// in slot 0.
			if (m_field_short(p_sentence, 1) == m_next_message) {
				m_built = true;
				m_next_message = 1;
				m_satellite_inx = 0;
				return true;
			}

			m_next_message++;
			return false;
		}	// Build

		// Private stuff --------------------------------------------
		private Int16[] m_id;
		private Int16[] m_azimuth;
		private Int16[] m_snr;
		private Int16[] m_elevation;
		private sbyte m_next_message;
		private sbyte m_satellite_inx;
		private sbyte m_sat_count;
		private bool m_built;
	}	// gtSatellites
}
