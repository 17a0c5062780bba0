using System;

namespace GpsToolsNET {
	internal class gtLicense : gtObject {
		/// <summary>
		/// Maps 0-9, A-Z, a-z onto 0..61 and adds chiffer mod 62; m_en_char reverses it.
		/// </summary>
		private sbyte m_de_char(sbyte encoded, sbyte chiffer) {
			sbyte Number;
			// Any other character counts as 0 ('0').
			if (encoded >= 48 && encoded <= 57)
				Number = (sbyte)((int)encoded - 48);
			else if (encoded >= 65 && encoded <= 90)
				Number = (sbyte)((int)encoded - 55);
			else if (encoded >= 97 && encoded <= 122)
				Number = (sbyte)((int)encoded - 97 + 10 + 26);
			else
				Number = (sbyte)0;

			// A negative chiffer can make the remainder negative, and the result is then 0.
			Number = (sbyte)((Number + chiffer) % 62);

			sbyte result = 0;
			if (Number >= 0 && Number <= 9)
				result = (sbyte)((int)Number + 48);
			else if (Number >= 10 && Number <= 35)
				result = (sbyte)((int)Number + 55);
			else if (Number >= 36 && Number <= 61)
				result = (sbyte)((int)Number - 36 + 97);
			return result;
		}

		/// <summary>
		/// Subtracts chiffer mod 62; the +62 keeps the value non-negative for chiffer up to 62.
		/// </summary>
		private sbyte m_en_char(sbyte plain, sbyte chiffer) {
			sbyte Number;
			if (plain >= 48 && plain <= 57)
				Number = (sbyte)((int)plain - 48);
			else if (plain >= 65 && plain <= 90)
				Number = (sbyte)((int)plain - 55);
			else if (plain >= 97 && plain <= 122)
				Number = (sbyte)((int)plain - 97 + 10 + 26);
			else
				Number = (sbyte)0;

			Number = (sbyte)((Number - chiffer + 62) % 62);

			sbyte result;
			if (Number >= 0 && Number <= 9)
				result = (sbyte)((int)Number + 48);
			else if (Number >= 10 && Number <= 35)
				result = (sbyte)((int)Number + 55);
			else if (Number >= 36 && Number <= 61)
				result = (sbyte)((int)Number - 36 + 97);
			else
				result = (sbyte)0;
			return result;
		}

		/// <summary>
		/// Only lengths 4 and 2 are handled; any other length gives 0.
		/// </summary>
		private Int16 m_array_to_short(sbyte[] arr, Int16 start, Int16 len) {
			Int16 number;
			if (len == 4) {
				number = (Int16) arr[start + 3];
				Int16 zw = (Int16) (arr[start + 1] + arr[start] * 10);
				zw *= 10;
                zw += arr[start + 2];
                number += (Int16) (zw * 10 + 12208);
			}
			else if (len == 2) {
				number = (Int16) (arr[start] * 10 + arr[start + 1] - 528);
			}
			else
				number = (Int16) 0;
			return number;
		}

		/// <summary>
		/// With a key: the key's own rule sets the process-wide validity, which is returned. With
		/// null: the stored validity. Either way false also sets the licence error.
		/// A key is 16 letters or digits; shifted back by m_de_char with a chiffer that depends on
		/// the position, each must become a digit; the digits read as three 4-digit numbers and
		/// two 2-digit check numbers, which must match the sums below.
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool LicenseKey(string key) {
			m_clear_err();

			if (key != null) {
				bool valid = key.Length == 16;
				sbyte[] digits = new sbyte[16];
				for (Int16 i = 0; valid && i < 16; i++) {
					char c = key[i];
					if (!(c >= '0' && c <= '9') && !(c >= 'A' && c <= 'Z') && !(c >= 'a' && c <= 'z'))
						valid = false;
					else {
						digits[i] = m_de_char((sbyte) c, (sbyte) ((i * 23 + 11) % 62));
						if (digits[i] < '0' || digits[i] > '9')
							valid = false;
					}
				}
				if (valid) {
					int a = m_array_to_short(digits, 0, 4);
					int b = m_array_to_short(digits, 4, 4);
					int c = m_array_to_short(digits, 8, 4);
					int check0 = m_array_to_short(digits, 12, 2);
					int check1 = m_array_to_short(digits, 14, 2);
					valid = (a * 31 + b * 17 + c * 7 + 41) % 97 == check0
						&& (a + b * 3 + c * 5 + check0 + 13) % 89 == check1;
				}
				m_license_key_valid = valid;
			}

			if (!m_license_key_valid)
				m_set_err(10001, Module.ERRMSG_INVALID_LICENSE_KEY);
			return m_license_key_valid;
		}	// LicenseKey

		static gtLicense() { }
		
		// Private stuff
		private static gtLicense m_unload_stopper;
		private static bool m_license_key_valid = false;
	}
}
