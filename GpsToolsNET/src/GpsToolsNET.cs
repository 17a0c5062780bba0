/*
 * Turns NMEA text into GPS values. gtEngine gets sentences in one of two ways: Parse feeds strings
 * by hand while the port is closed, or a background thread reads them from the serial layer once
 * the port is enabled. Each sentence is routed by its command number to handlers that build fix,
 * movement, satellite and quality objects. In event mode the handlers pass these objects to the
 * assigned callbacks. In no-events mode they store the newest object under the lock and signal any
 * waiting Get call, which returns a copy. The public wrappers call an internal getter and then an
 * error check.
 */
using System;

namespace GpsToolsNET
{
	/// <summary>
	/// Quality provides methods for extracting DOP values.
	/// </summary>
	internal partial class gtQuality: gtObject
	{
		/// <summary>
		/// Filled only by the constructors of the partial class; the getters return them as stored
		/// and first clear the error state.
		/// </summary>
		private double m_HDOP;
		private double m_VDOP;
		private double m_PDOP;
		public double GetHDOP()
		{
			m_clear_err();
			return m_HDOP;
		}
		public double GetVDOP()
		{
			m_clear_err();
			return m_VDOP;
		}
		public double GetPDOP()
		{
			m_clear_err();
			return m_PDOP;
		}
	}
	internal class gtEngine: gtObject
	{
		//--- event callback pointers ---
		public fpGeneric CallbackGeneric;
		public fpGGA CallbackGGA;
		public fpGLL CallbackGLL;
		public fpRMC CallbackRMC;
		public fpGpsFix CallbackGpsFix;
		public fpMovement CallbackMovement;
		public fpSatellites CallbackSatellites;
		public fpQuality CallbackQuality;
		public fpComStatus CallbackComStatus;
		public unsafe void* Parent;
	
		private gtNmeaSerial m_pNmeaSerial;
		private gtNmeaParser m_pNmeaParser;
		private bool m_license_valid;
		private bool m_all_events_generic;
		/// <summary>
		/// Always a valid index, because SetGpsDatum rejects anything outside 1 to 27 and the
		/// constructor uses the WGS 84 constant.
		/// </summary>
		private short m_datum_inx;
	
		/// <summary>
		/// Either 0 or 1; Parse, SetComPort, SetNoEvents and the Get methods all branch on it.
		/// </summary>
		private short m_port_enabled;
		private short m_com_port;
		private int m_baud_rate;
		/// <summary>
		/// Written by GetGpsFix and read by the serial thread in m_GpsFix, where it filters which
		/// fixes wake a waiting caller.
		/// </summary>
		private short m_expected_fix_type;
		private bool m_no_events;
	
		//--- threads
		private System.Threading.Thread m_thread_serial;
		private gtEvent m_event_end_serial;
	
		/// <summary>
		/// Receives satellite sentences one at a time until Build reports it complete; then it is
		/// handed off and cleared, so the next sentence starts a fresh object.
		/// </summary>
		private gtSatellites m_pBuildSatellites;
		/// <summary>
		/// Newest stored objects for no-events mode, each holding its own reference; they are
		/// replaced and released only under Lock.
		/// </summary>
		private gtSatellites m_pLastSatellites;
		private gtGpsFix     m_pLastGpsFix;
		private gtMovement   m_pLastMovement;
		private gtQuality    m_pLastQuality;
	
		// values for the event functions
		private gtEvent m_gps_fix_event;
		private gtEvent m_movement_event;
		private gtEvent m_satellites_event;
		private gtEvent m_quality_event;
	
		/// <summary>
		/// Port 0 and baud 0 (auto-detect), port closed, events on, not all events generic, and the
		/// datum that NMEA gives, WGS 84.
		/// </summary>
		public gtEngine()
		{
			MakeThreadSafe();
			m_pNmeaSerial = new gtNmeaSerial();
			m_pNmeaParser = new gtNmeaParser();
			m_license_valid = false;
			m_all_events_generic = false;
			m_datum_inx = gtDatumCalc.DATUM_WGS84;
			m_port_enabled = 0;
			m_com_port = 0;
			m_baud_rate = 0;
			m_expected_fix_type = 0;
			m_no_events = false;
		}
		/// <summary>
		/// Ends the serial thread if it runs and frees the serial layer, the parser and every
		/// value held.
		/// </summary>
		public override void Destroy()
		{
			// The serial thread is joined before the serial layer and parser are released, so the
			// thread never uses a released object.
			if (m_port_enabled != 0)
			{
				m_end_threads();
				m_port_enabled = 0;
			};
			if (m_pNmeaSerial != null)
				if (m_pNmeaSerial.Release() == 0)
					m_pNmeaSerial.Destroy();
			m_pNmeaSerial = null;
			if (m_pNmeaParser != null)
				if (m_pNmeaParser.Release() == 0)
					m_pNmeaParser.Destroy();
			m_pNmeaParser = null;
			if (m_pBuildSatellites != null)
				if (m_pBuildSatellites.Release() == 0)
					m_pBuildSatellites.Destroy();
			m_pBuildSatellites = null;
			// Called last, once the thread is gone, so no handler can store a new object after the
			// release.
			m_release_buffered_objects();
		}
	
		//--- public functions --
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool Parse(gtString str)
		{
			gtNmeaSentence sentence;
			m_clear_err();
			// A hand-fed stream would mix with the serial thread's stream, so Parse is refused
			// while the port is open.
			if (m_port_enabled != 0)
			{
				m_set_err(10006, Module.ERRMSG_PORT_CANNOT_BE_ENABLED);
				return false;
			};
			if (!m_check_license())
				return false;
			// The first Parse call decides whether any sentence is complete; the loop then keeps
			// reading sentences until Parse returns false. Parse still returns true when nothing
			// was written or no sentence was complete.
			if (m_pNmeaParser.Write(str) && m_pNmeaParser.Parse())
			{
				do
				{
					sentence = m_pNmeaParser.ReadSentence();
					m_raise_nmea_events(sentence);
					if (sentence != null)
						if (sentence.Release() == 0)
							sentence.Destroy();
				} while(m_pNmeaParser.Parse() != false);
			};
			return true;
		}
		public void SetAllEventsGeneric([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool all_events_generic)
		{
			m_clear_err();
			m_all_events_generic = all_events_generic;
		}
		public unsafe void SetComPort(short com_port)
		{
			m_clear_err();
			if (m_port_enabled != 0)
				m_set_err(10006, Module.ERRMSG_PORT_CANNOT_BE_ENABLED);
			else m_com_port = com_port;
		}
		public unsafe void SetBaudRate(int baud_rate)
		{
			m_clear_err();
			// In auto-detect mode (com port or baud 0) the rate cannot change while the port is
			// open. With port 3 and baud 4800 and the port open, 9600 passes to the serial layer
			// at once; with the port closed it is only stored for the next open.
			if ((m_com_port == 0 || m_baud_rate == 0) && m_port_enabled != 0)
				m_set_err(10006, Module.ERRMSG_AUTODETECT_MODE_NOT_ALLOWED);
			else
			{
				switch(baud_rate)
				{
					case 0:
					case 110:
					case 300:
					case 600:
					case 1200:
					case 2400:
					case 4800:
					case 9600:
					case 14400:
					case 19200:
					case 38400:
					case 56000:
					case 57600:
					case 115200:
					case 128000:
					case 256000:
						m_baud_rate = baud_rate;
						if (m_port_enabled != 0)
							m_pNmeaSerial.SetBaudRate(baud_rate);
						break;
					// An unlisted rate such as 5000 leaves the stored rate unchanged.
					default:
						m_set_err(10003, Module.ERRMSG_UNKNOWN_BAUDRATE);
						break;
				}
			};
		}
		public unsafe void SetGpsDatum(short datum_inx)
		{
			m_clear_err();
			// The range 1 to 27 is inclusive; 0 or 28 sets the error and keeps the old datum.
			if (datum_inx >= 1 && datum_inx <= 27)
				m_datum_inx = datum_inx;
			else m_set_err(10003, Module.ERRMSG_UNKNOWN_DATUM);
		}
		public unsafe void SetNoEvents([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool no_events)
		{
			m_clear_err();
			if (m_port_enabled != 0)
				m_set_err(10006, Module.ERRMSG_PORT_CANNOT_BE_ENABLED);
			else m_no_events = no_events;
		}
		public unsafe void SetPortEnabled([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool enabled)
		{
			m_clear_err();
			if (!m_check_license())
				return;
			if (enabled)
			{
				if (m_port_enabled != 0)
					return;
				// If either the port or the baud is 0, OpenPort is not called here, and the thread
				// starts without an open port.
				if (m_com_port != 0 && m_baud_rate != 0 && !m_pNmeaSerial.OpenPort(m_com_port, m_baud_rate))
				{
					m_copy_err(m_pNmeaSerial);
					return;
				};
				m_port_enabled = 1;
				if (!m_start_threads())
				{
					m_pNmeaSerial.Close();
					m_port_enabled = 0;
				};
			}
			else
			{
				if (m_port_enabled != 0)
				{
					if (m_end_threads())
						m_port_enabled = 0;
					else
					{
						m_set_err(10005, Module.ERRMSG_FAILED_TO_END_SERIAL_THREAD);
						m_port_enabled = 0;
					};
				};
			};
		}
		public short GetGpsDatum()
		{
			m_clear_err();
			return m_datum_inx;
		}
		public unsafe gtGpsFix GetGpsFix(int timeout, short fix_type)
		{
			gtGpsFix fix;
			m_clear_err();
			// The polling Get methods only work in no-events mode, because only that mode fills
			// the stored objects.
			if (!m_no_events)
			{
				m_set_err(10006, Module.ERRMSG_NOEVENT_NOT_SET);
				return null;
			};
			if (m_port_enabled == 0)
			{
				m_set_err(10006, Module.ERRMSG_PORT_MUST_BE_ENABLED);
				return null;
			};
			fix = null;
			// Set before the event exists, so the serial thread sees the new threshold once it can
			// see the event.
			m_expected_fix_type = fix_type;
			if (timeout > 0)
			{
				// The event is created under the lock, so m_GpsFix sees either null or a finished
				// event.
				Lock();
				m_gps_fix_event = new gtEvent();
				Unlock();
				// The wait runs without the lock, so the serial thread can take it, store a fix
				// and signal.
				if (m_gps_fix_event.WaitTimeout(timeout))
				{
					Lock();
					fix = new gtGpsFix(m_pLastGpsFix);
				}
				else
				{
					Lock();
				};
				// The event is released and cleared under the lock, so a handler that takes the
				// lock afterwards finds null and does not signal a released event.
				if (m_gps_fix_event != null)
					if (m_gps_fix_event.Release() == 0)
						m_gps_fix_event.Destroy();
				m_gps_fix_event = null;
				Unlock();
			}
			else
			{
				Lock();
				// With a timeout of 0 or less there is no wait: the caller gets a copy of the
				// newest stored fix, or null if none has been stored since the port opened or the
				// buffers were cleared.
				if (m_pLastGpsFix != null)
					fix = new gtGpsFix(m_pLastGpsFix);
				Unlock();
			};
			return fix;
		}
		public unsafe gtSatellites GetSatellites(int time_out)
		{
			gtSatellites satellites;
			m_clear_err();
			if (!m_no_events)
			{
				m_set_err(10006, Module.ERRMSG_NOEVENT_NOT_SET);
				return null;
			};
			if (m_port_enabled == 0)
			{
				m_set_err(10006, Module.ERRMSG_PORT_MUST_BE_ENABLED);
				return null;
			};
			satellites = null;
			// Follows the same wait-then-copy pattern as GetGpsFix, but with no threshold: any
			// satellite set finished while waiting wakes the caller.
			if (time_out > 0)
			{
				Lock();
				m_satellites_event = new gtEvent();
				Unlock();
				if (m_satellites_event.WaitTimeout(time_out))
				{
					Lock();
					satellites = new gtSatellites(m_pLastSatellites);
				}
				else
				{
					Lock();
				};
				if (m_satellites_event != null)
					if (m_satellites_event.Release() == 0)
						m_satellites_event.Destroy();
				m_satellites_event = null;
				Unlock();
			}
			else
			{
				Lock();
				if (m_pLastSatellites != null)
					satellites = new gtSatellites(m_pLastSatellites);
				Unlock();
			};
			return satellites;
		}
		public unsafe gtMovement GetMovement(int time_out)
		{
			gtMovement movement;
			m_clear_err();
			if (!m_no_events)
			{
				m_set_err(10006, Module.ERRMSG_NOEVENT_NOT_SET);
				return null;
			};
			if (m_port_enabled == 0)
			{
				m_set_err(10006, Module.ERRMSG_PORT_MUST_BE_ENABLED);
				return null;
			};
			movement = null;
			// Follows the same pattern as GetSatellites; only movement objects that m_Movement
			// judged valid are stored.
			if (time_out > 0)
			{
				Lock();
				m_movement_event = new gtEvent();
				Unlock();
				if (m_movement_event.WaitTimeout(time_out))
				{
					Lock();
					movement = new gtMovement(m_pLastMovement);
				}
				else
				{
					Lock();
				};
				if (m_movement_event != null)
					if (m_movement_event.Release() == 0)
						m_movement_event.Destroy();
				m_movement_event = null;
				Unlock();
			}
			else
			{
				Lock();
				if (m_pLastMovement != null)
					movement = new gtMovement(m_pLastMovement);
				Unlock();
			};
			return movement;
		}
		public unsafe gtQuality GetQuality(int time_out)
		{
			gtQuality quality;
			m_clear_err();
			if (!m_no_events)
			{
				m_set_err(10006, Module.ERRMSG_NOEVENT_NOT_SET);
				return null;
			};
			if (m_port_enabled == 0)
			{
				m_set_err(10006, Module.ERRMSG_PORT_MUST_BE_ENABLED);
				return null;
			};
			quality = null;
			// Follows the same pattern; every quality object built while waiting is stored,
			// because m_Quality makes no validity check.
			if (time_out > 0)
			{
				Lock();
				m_quality_event = new gtEvent();
				Unlock();
				if (m_quality_event.WaitTimeout(time_out))
				{
					Lock();
					quality = new gtQuality(m_pLastQuality);
				}
				else
				{
					Lock();
				};
				if (m_quality_event != null)
					if (m_quality_event.Release() == 0)
						m_quality_event.Destroy();
				m_quality_event = null;
				Unlock();
			}
			else
			{
				Lock();
				if (m_pLastQuality != null)
					quality = new gtQuality(m_pLastQuality);
				Unlock();
			};
			return quality;
		}
		public gtComStatus GetComStatus()
		{
			m_clear_err();
			short valid;
			valid = 0;
			// Reports the rate and port the serial layer is using, not the stored settings, so
			// auto-detect results show here.
			if (m_pNmeaSerial.ValidNmea())
				valid = 1;
			return new gtComStatus(m_pNmeaSerial.BaudRate, m_pNmeaSerial.ComPort, valid, false);
		}
		public unsafe void WriteData(gtString data)
		{
			m_clear_err();
			if (m_port_enabled == 0)
				m_set_err(10006, Module.ERRMSG_PORT_MUST_BE_ENABLED);
			else if (m_com_port != 0 && m_baud_rate != 0)
			{
				m_pNmeaSerial.Write(data);
				m_copy_err(m_pNmeaSerial);
			}
			else m_set_err(10006, Module.ERRMSG_AUTODETECT_MODE_NOT_ALLOWED);
		}

		//--- private functions ---
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		private bool m_check_license()
		{
			gtLicense license;
			// Only a successful check is cached; after a failure every later call builds a new
			// license object and checks again.
			if (!m_license_valid)
			{
				license = new gtLicense();
				m_license_valid = license.LicenseKey(null);
				if (!m_license_valid)
					m_copy_err(license);
				if (license != null)
					if (license.Release() == 0)
						license.Destroy();
			};
			return m_license_valid;
		}
		private void m_raise_nmea_events(gtNmeaSentence sentence)
		{
			// With all events generic, the typed handlers are skipped and only the generic
			// callback runs. Command 1, for example, otherwise reaches the RMC, fix and movement
			// handlers before the generic one.
			if (!m_all_events_generic)
			{
				switch(sentence.GetCmd())
				{
					case 1:
						m_RMC(sentence);
						m_GpsFix(sentence);
						m_Movement(sentence);
						break;
					case 2:
						m_GLL(sentence);
						m_GpsFix(sentence);
						break;
					case 3:
						m_GGA(sentence);
						m_GpsFix(sentence);
						break;
					case 4:
						m_Satellites(sentence);
						m_Movement(sentence);
						break;
					case 5:
						m_Quality(sentence);
						break;
					case 6:
						m_Movement(sentence);
						break;
				}
			};
			// Runs for every sentence, after any typed handlers, whatever the command number.
			m_Sentence(sentence);
		}
		private void m_GGA(gtNmeaSentence p_sentence)
		{
			if (!m_no_events && CallbackGGA != null)
			{
				// The extra reference belongs to the callback; the caller's own release after
				// dispatch then does not destroy the sentence while the callback holds it.
				p_sentence.AddRef();
				CallbackGGA(p_sentence);
			};
		}
		private void m_GLL(gtNmeaSentence p_sentence)
		{
			if (!m_no_events && CallbackGLL != null)
			{
				p_sentence.AddRef();
				CallbackGLL(p_sentence);
			};
		}
		private void m_RMC(gtNmeaSentence p_sentence)
		{
			if (!m_no_events && CallbackRMC != null)
			{
				p_sentence.AddRef();
				CallbackRMC(p_sentence);
			};
		}
		private void m_Satellites(gtNmeaSentence p_sentence)
		{
			// In event mode with no callback, satellites are not built at all. In no-events mode
			// they are always built so a poll can find them.
			if (!m_no_events && CallbackSatellites == null)
				return;
			if (m_pBuildSatellites == null)
				m_pBuildSatellites = new gtSatellites();
			// Build returns false until the set is complete; until then the partial object stays
			// in the field between calls.
			if (m_pBuildSatellites.Build(p_sentence))
			{
				if (!m_no_events)
				{
					m_pBuildSatellites.AddRef();
					CallbackSatellites(m_pBuildSatellites);
				}
				else
				{
					Lock();
					if (m_satellites_event != null)
					{
						// Storing takes one reference for the stored slot, then drops the old one.
						// The build object's own reference is released below, leaving the stored
						// slot as the only holder.
						if (m_pBuildSatellites != null)
							m_pBuildSatellites.AddRef();
						if (m_pLastSatellites != null)
							if (m_pLastSatellites.Release() == 0)
								m_pLastSatellites.Destroy();
						m_pLastSatellites = null;
						m_pLastSatellites = m_pBuildSatellites;
						m_satellites_event.Set();
						Unlock();
					}
					else
					{
						if (m_pBuildSatellites != null)
							m_pBuildSatellites.AddRef();
						if (m_pLastSatellites != null)
							if (m_pLastSatellites.Release() == 0)
								m_pLastSatellites.Destroy();
						m_pLastSatellites = null;
						m_pLastSatellites = m_pBuildSatellites;
						Unlock();
					};
				};
				// The build reference is released in every branch, so the next satellite sentence
				// starts a new object.
				if (m_pBuildSatellites != null)
					if (m_pBuildSatellites.Release() == 0)
						m_pBuildSatellites.Destroy();
				m_pBuildSatellites = null;
			};
		}
		private void m_GpsFix(gtNmeaSentence p_sentence)
		{
			gtGpsFix fix;
			int fix_type;
			if (!m_no_events && CallbackGpsFix == null)
				return;
			fix = new gtGpsFix(p_sentence, m_datum_inx);
			fix.MakeThreadSafe();
			fix_type = fix.GetFixType();
			// A fix type of 0 is never delivered or stored.
			if (fix_type != 0)
			{
				if (!m_no_events)
				{
					fix.AddRef();
					CallbackGpsFix(fix);
				}
				else
				{
					Lock();
					if (m_gps_fix_event != null)
					{
						// The threshold applies only while a caller waits. With expected type 3, a
						// type-2 fix is dropped and the caller keeps waiting, while the old stored
						// fix stays in place.
						if (fix_type >= m_expected_fix_type)
						{
							if (fix != null)
								fix.AddRef();
							if (m_pLastGpsFix != null)
								if (m_pLastGpsFix.Release() == 0)
									m_pLastGpsFix.Destroy();
							m_pLastGpsFix = null;
							m_pLastGpsFix = fix;
							// Set comes before the lock is released, so a caller that timed out
							// cannot release and clear the event in between; the woken caller
							// takes the lock once it is released to copy the stored fix.
							m_gps_fix_event.Set();
							Unlock();
						}
						else
						{
							Unlock();
						};
					}
					else
					{
						// With no waiter, every nonzero fix replaces the stored one whatever its
						// type, so a later timeout-0 poll returns the newest fix.
						if (fix != null)
							fix.AddRef();
						if (m_pLastGpsFix != null)
							if (m_pLastGpsFix.Release() == 0)
								m_pLastGpsFix.Destroy();
						m_pLastGpsFix = null;
						m_pLastGpsFix = fix;
						Unlock();
					};
				};
			};
			// Drops the reference held by this method; a delivered or stored fix keeps the one
			// added for it.
			if (fix != null)
				if (fix.Release() == 0)
					fix.Destroy();
		}
		private void m_Movement(gtNmeaSentence p_sentence)
		{
			gtMovement movement;
			if (!m_no_events && CallbackMovement == null)
				return;
			movement = new gtMovement(p_sentence);
			movement.MakeThreadSafe();
			// Invalid movement objects are neither delivered nor stored, so the previous stored
			// value stays.
			if (movement.GetValid())
			{
				if (!m_no_events)
				{
					movement.AddRef();
					CallbackMovement(movement);
				}
				else
				{
					Lock();
					if (m_movement_event != null)
					{
						if (movement != null)
							movement.AddRef();
						if (m_pLastMovement != null)
							if (m_pLastMovement.Release() == 0)
								m_pLastMovement.Destroy();
						m_pLastMovement = null;
						m_pLastMovement = movement;
						m_movement_event.Set();
						Unlock();
					}
					else
					{
						if (movement != null)
							movement.AddRef();
						if (m_pLastMovement != null)
							if (m_pLastMovement.Release() == 0)
								m_pLastMovement.Destroy();
						m_pLastMovement = null;
						m_pLastMovement = movement;
						Unlock();
					};
				};
			};
			if (movement != null)
				if (movement.Release() == 0)
					movement.Destroy();
		}
		private void m_Quality(gtNmeaSentence p_sentence)
		{
			gtQuality quality;
			if (!m_no_events && CallbackQuality == null)
				return;
			quality = new gtQuality(p_sentence);
			// No validity test: every quality sentence is delivered or replaces the stored value.
			if (!m_no_events)
			{
				quality.AddRef();
				CallbackQuality(quality);
			}
			else
			{
				Lock();
				if (m_quality_event != null)
				{
					if (quality != null)
						quality.AddRef();
					if (m_pLastQuality != null)
						if (m_pLastQuality.Release() == 0)
							m_pLastQuality.Destroy();
					m_pLastQuality = null;
					m_pLastQuality = quality;
					m_quality_event.Set();
					Unlock();
				}
				else
				{
					if (quality != null)
						quality.AddRef();
					if (m_pLastQuality != null)
						if (m_pLastQuality.Release() == 0)
							m_pLastQuality.Destroy();
					m_pLastQuality = null;
					m_pLastQuality = quality;
					Unlock();
				};
			};
			if (quality != null)
				if (quality.Release() == 0)
					quality.Destroy();
		}
		private void m_ComStatus(gtComStatus status)
		{
			if (!m_no_events && CallbackComStatus != null)
			{
				status.AddRef();
				CallbackComStatus(status);
			};
		}
		private void m_Sentence(gtNmeaSentence p_sentence)
		{
			if (!m_no_events && CallbackGeneric != null)
			{
				p_sentence.AddRef();
				CallbackGeneric(p_sentence);
			};
		}
		
		private void m_serial_func()
		{
			gtComStatus status;
			gtNmeaSentence sentence;
			bool stop = false;
			while(!stop)
			{
				// Run blocks until something happens and returns a code. 1 ends the loop, 2 clears
				// stored objects and reports the status, 3 only reports the status, 4 hands over a
				// finished sentence. Other codes just loop again.
				switch(m_pNmeaSerial.Run(m_event_end_serial, m_com_port))
				{
					case 1:
						// stop requested
						stop = true;
						break;
					case 2:
						// Stored objects are dropped before the status is reported, so polls after
						// this event cannot return values from before it.
						m_release_buffered_objects();
						if (!m_no_events)
						{
							status = GetComStatus();
							status.MakeThreadSafe();
							m_ComStatus(status);
							if (status != null)
								if (status.Release() == 0)
									status.Destroy();
						};
						break;
					case 3:
						if (!m_no_events)
						{
							status = GetComStatus();
							status.MakeThreadSafe();
							m_ComStatus(status);
							if (status != null)
								if (status.Release() == 0)
									status.Destroy();
						};
						break;
					case 4:
						// sentence value
						sentence = m_pNmeaSerial.pNmeaParser.ReadSentence();
						sentence.MakeThreadSafe();
						m_raise_nmea_events(sentence);
						if (sentence != null)
							if (sentence.Release() == 0)
								sentence.Destroy();
						break;
				}
			};
			// Clears stored objects after the loop ends, so a later poll finds nothing left from
			// the last session.
			m_release_buffered_objects();
		}
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		private bool m_start_threads()
		{
			// A fresh end event is made for each start, so an event already signalled by an
			// earlier stop cannot end the new thread at once.
			m_event_end_serial = new gtEvent();
			m_thread_serial = new System.Threading.Thread(new System.Threading.ThreadStart(m_serial_func));
			m_thread_serial.Start();
			return true;
		}
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		private bool m_end_threads()
		{
			if (m_thread_serial != null)
			{
				// Signal first, then Join: Join blocks until the thread sees the event in Run and
				// leaves its loop.
				m_event_end_serial.Set();
				m_thread_serial.Join();
				m_thread_serial = null;
				// Each start makes a new end event, so this one is released once its thread is gone.
				if (m_event_end_serial.Release() == 0)
					m_event_end_serial.Destroy();
				m_event_end_serial = null;
			};
			m_release_buffered_objects();
			return true;
		}
		private void m_release_buffered_objects()
		{
			// Under the lock, because the serial thread and the polling Get methods reach these
			// fields from other threads.
			Lock();
			if (m_pLastGpsFix != null)
				if (m_pLastGpsFix.Release() == 0)
					m_pLastGpsFix.Destroy();
			m_pLastGpsFix = null;
			if (m_pLastMovement != null)
				if (m_pLastMovement.Release() == 0)
					m_pLastMovement.Destroy();
			m_pLastMovement = null;
			if (m_pLastSatellites != null)
				if (m_pLastSatellites.Release() == 0)
					m_pLastSatellites.Destroy();
			m_pLastSatellites = null;
			if (m_pLastQuality != null)
				if (m_pLastQuality.Release() == 0)
					m_pLastQuality.Destroy();
			m_pLastQuality = null;
			Unlock();
		}
	}
	
	public partial class Satellite
	{
		private gtSatellite m_pSatellite;
		public short ID
		{
			get
			{
				// Each getter reads the value first and then runs the error check, so a failed
				// read is checked before the value is returned.
				short r = m_pSatellite.GetID();
				m_check_err();
				return r;
			}
		}
		public short SNR
		{
			get
			{
				short r = m_pSatellite.GetSNR();
				m_check_err();
				return r;
			}
		}
		public short Elevation
		{
			get
			{
				short r = m_pSatellite.GetElevation();
				m_check_err();
				return r;
			}
		}
		public short Azimuth
		{
			get
			{
				short r = m_pSatellite.GetAzimuth();
				m_check_err();
				return r;
			}
		}
		internal Satellite(gtSatellite satellite)
		{
			m_pSatellite = satellite;
		}
	}
	
	public partial class Satellites
	{
		private gtSatellites m_pSatellites;
		public Satellite Item(short Index)
		{
			// A new wrapper is made for each call, so two calls with the same index return
			// different Satellite objects over the same item.
			gtSatellite pSatellite = m_pSatellites.Item(Index);
			m_check_err();
			return new Satellite(pSatellite);
		}
		public short Count
		{
			get
			{
				short r = m_pSatellites.GetCount();
				m_check_err();
				return r;
			}
		}
		internal Satellites(gtSatellites satellites)
		{
			m_pSatellites = satellites;
		}
	}
	
	public partial class NmeaSentence
	{
		private gtNmeaSentence m_pNmeaSentence;
		public string Fields(short Index)
		{
			gtString str;
			str = m_pNmeaSentence.GetField(Index);
			m_check_error();
			// The string is converted only after the error check.
			return str.NETGetString();
		}
		public short FieldsCount
		{
			get
			{
				short r = m_pNmeaSentence.GetCount();
				m_check_error();
				return r;
			}
		}
		public string Command
		{
			get
			{
				gtString str;
				str = m_pNmeaSentence.GetCmdStr();
				m_check_error();
				return str.NETGetString();
			}
		}
		public string Sentence
		{
			get
			{
				gtString str;
				str = m_pNmeaSentence.GetSentence();
				m_check_error();
				return str.NETGetString();
			}
		}
		internal NmeaSentence(gtNmeaSentence sentence)
		{
			m_pNmeaSentence = sentence;
		}
	}
	
	public partial class NmeaRMC
	{
		private gtNmeaRMC m_pNmeaRMC;
		public double GroundSpeed(short frm)
		{
			double r = m_pNmeaRMC.GetGroundSpeed(frm);
			m_check_err();
			return r;
		}
		public Position Position
		{
			get
			{
				gtPosition pos = m_pNmeaRMC.GetPosition();
				m_check_err();
				return new Position(pos);
			}
		}
		public bool Valid
		{
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				bool r = m_pNmeaRMC.GetValid();
				m_check_err();
				return r;
			}
		}
		public System.DateTime UTC
		{
			get
			{
				gtDate date;
				date = m_pNmeaRMC.GetUTC();
				m_check_err();
				// A zero year means only a time was set. For example, 12:30:15.250 with year 0
				// returns 0001-01-01 12:30:15.250, the earliest DateTime date.
				if (date.Year != 0)
				{
					// if year is not zero a date value was set, so package it.
					return new System.DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.MilliSecond);
				};
				return new System.DateTime(0001,0001,0001,date.Hour, date.Minute, date.Second, date.MilliSecond);
			}
		}
		public double Heading
		{
			get
			{
				double r = m_pNmeaRMC.GetHeading();
				m_check_err();
				return r;
			}
		}
		public double MagneticVariation
		{
			get
			{
				double r = m_pNmeaRMC.GetMagneticVariation();
				m_check_err();
				return r;
			}
		}
		internal NmeaRMC(gtNmeaRMC rmc)
		{
			m_pNmeaRMC = rmc;
		}
	}

	public partial class Quality
	{
		private gtQuality m_pQuality;
		public double HDOP
		{
			get
			{
				// Each property reads the internal getter, which clears the internal error state,
				// and then runs the error check before returning.
				double r = m_pQuality.GetHDOP();
				m_check_err();
				return r;
			}
		}
		public double VDOP
		{
			get
			{
				double r = m_pQuality.GetVDOP();
				m_check_err();
				return r;
			}
		}
		public double PDOP
		{
			get
			{
				double r = m_pQuality.GetPDOP();
				m_check_err();
				return r;
			}
		}
		internal Quality(gtQuality quality)
		{
			m_pQuality = quality;
		}
	}

}
