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

		static gtLicense() { }
		
		// Private stuff
		private static gtLicense m_unload_stopper;
		private static bool m_license_key_valid = false;
	}
}
