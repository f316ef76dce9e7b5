using System;
using System.Text;
using System.IO;
using Microsoft.Win32.Security;

namespace Valsara.Advantage
{
	/// <summary>
	/// Registration class for Advantage.  This class can determine whether the currently installed software is in its shareware trial mode
	/// or if it has been activated with a purchased registration code.
	/// </summary>
	internal class Registration
	{
		#region Data Members

		private static int keyCompareValue = 350766493;
		private RandomNumbers rand;
		private static string registryValuePassword;
		private static byte[] registryKeyNamePasswordBytes;
		private enum RegistrySetting
		{
			RegistrationCode,
			InstallDate,
			LastRunDate
		}
		private byte[] registrationCodeKeyNameBytes = new byte[] {96, 116, 22, 123, 115, 26, 104, 94, 77, 37, 1, 123, 114, 83, 63, 15,
													3, 116, 23, 87, 81, 62, 11, 120, 6, 26, 48, 51, 95, 26, 3, 85,
													64, 98, 2, 62, 36, 6, 62, 31, 2, 48, 21, 69};

		private byte[] installDateKeyNameBytes = new byte[] {96, 116, 22, 123, 115, 26, 104, 15, 74, 115, 4, 40, 35, 86, 111, 15,
													5, 121, 20, 87, 81, 62, 12, 43, 4, 26, 105, 49, 3, 64, 3, 85,
													70, 98, 14, 109, 117, 3, 63, 27, 85, 62, 18, 69};

		private byte[] lastRunDateKeyNameBytes = new byte[] {96, 116, 22, 123, 115, 26, 104, 2, 25, 32, 1, 40, 39, 7, 57, 15,
													53, 123, 23, 2, 81, 62, 89, 127, 12, 26, 106, 48, 2, 78, 3, 87,
													74, 55, 4, 59, 37, 83, 59, 20, 6, 108, 67, 69};


		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the Registration class.
		/// </summary>
		public Registration()
		{
			rand = new RandomNumbers();
			// Both passwords are digits taken from the decimal form of keyCompareValue, so every
			// instance gets the same values. Substring needs at least nine digits.
			registryValuePassword = keyCompareValue.ToString().Substring(3,6) + "\0";
			registryKeyNamePasswordBytes = Encoding.ASCII.GetBytes(keyCompareValue.ToString().Substring(2,7));
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Registers the registration code by extracting the appropriate data from the code.
		/// </summary>
		/// <param name="registrationCode">The registration code supplied by the user.</param>
		/// <returns>True if the registration code is valid.</returns>
		public bool RegisterCode(string registrationCode)
		{			
			bool result = this.DecodeRegistrationKey(registrationCode);

			// The code is stored only after it decodes and passes its checks. A successful decode
			// also sets App.RegistrationType and App.SerialNumber.
			if (result == true)
				this.SaveRegistryString(RegistrySetting.RegistrationCode, registrationCode);

			return result;
		}

		/// <summary>
		/// Performs the validation by comparing data to the expected for the registration code they've entered.
		/// </summary>
		/// <returns>True if the software is activated.</returns>
		public bool ValidateRegistration()
		{
			if (!ReadRegistrationCode())
				return false;

			if (App.RegistrationType == Enums.RegistrationType.Demo)
			{
				DateTime installDate, lastRunDate, now;
				string[] dateFields;

				#region Get InstallDate and LastRunDate values

				string installDateStr;

				try
				{
					installDateStr = this.GetRegistryString(RegistrySetting.InstallDate);
				}
				catch
				{
					return false;
				}

				string lastRunDateStr;
				
				try
				{
					lastRunDateStr = this.GetRegistryString(RegistrySetting.LastRunDate);
				}
				catch
				{
					return false;
				}

				// A stored value without a "^" separator is treated as missing. The dates are
				// reset only when both values are missing.
				if ((installDateStr.Length > 0) && (installDateStr.IndexOf("^") < 0))
					installDateStr = "";

				if ((lastRunDateStr.Length > 0) && (lastRunDateStr.IndexOf("^") < 0))
					lastRunDateStr = "";

				//If this is the first usage, set them both to the installation time.
				if (installDateStr.Length == 0 && lastRunDateStr.Length == 0)
				{
					now = DateTime.Now;
					// Fields are unpadded and in Year^Month^Day^Hour^Minute^Second order, so a
					// March date stores its month as "3". The parsing below expects exactly six
					// fields.
					installDateStr = lastRunDateStr = now.Year.ToString() + "^" + now.Month.ToString() + "^" + now.Day.ToString() + "^" + now.Hour.ToString() + "^" + now.Minute.ToString() + "^" + now.Second.ToString();
					this.SaveRegistryString(RegistrySetting.InstallDate, installDateStr);
					this.SaveRegistryString(RegistrySetting.LastRunDate, lastRunDateStr);
				}
				#endregion
				
				#region Track Current Run Time

				//Update the lastRunDate, but only if it's later than it currently is.
				dateFields = lastRunDateStr.Split('^');
				// If only one of the two values is empty, this split yields a single field and the
				// exception propagates to the caller.
				if (dateFields.Length != 6)
					throw new Exception();
				lastRunDate = new DateTime(Convert.ToInt32(dateFields[0]), Convert.ToInt32(dateFields[1]), Convert.ToInt32(dateFields[2]), Convert.ToInt32(dateFields[3]), Convert.ToInt32(dateFields[4]), Convert.ToInt32(dateFields[5]));
				// The last run date only ever moves forward, so turning the system clock back does
				// not lengthen the trial.
				if (DateTime.Now > lastRunDate)
				{
					//Always update the last run time to be the current computer time
					lastRunDate = DateTime.Now;
					this.SaveRegistryString(RegistrySetting.LastRunDate, lastRunDate.Year.ToString() + "^" + lastRunDate.Month.ToString() + "^" + lastRunDate.Day.ToString() + "^" + lastRunDate.Hour.ToString() + "^" + lastRunDate.Minute.ToString() + "^" + lastRunDate.Second.ToString());
				}
				#endregion

				#region Get Days Remaining in Evaluation
			
				dateFields = installDateStr.Split('^');
				if (dateFields.Length != 6)
					throw new Exception();
				installDate = new DateTime(Convert.ToInt32(dateFields[0]), Convert.ToInt32(dateFields[1]), Convert.ToInt32(dateFields[2]), Convert.ToInt32(dateFields[3]), Convert.ToInt32(dateFields[4]), Convert.ToInt32(dateFields[5]));
				// The trial lasts 15 days, counted to the last run date. With the last run 9 days
				// after install, 6 days remain. The result is floored at 0.
				App.EvaluationDaysRemaining = 15 - (lastRunDate - installDate).Days;
				if (App.EvaluationDaysRemaining < 0)
					App.EvaluationDaysRemaining = 0;
				#endregion
			}

			return true;
		}


		/// <summary>
		/// Performs the hack detection process.  Checks against the stored key and user-supplied registration code
		/// to determine whether the registration code is the correct value for the specific key stored by the executable.
		/// </summary>
		/// <returns>True if the registration code is valid and activates the software.</returns>
		private bool ReadRegistrationCode()
		{
			string registrationCodeStr;
			
			try
			{
				registrationCodeStr = this.GetRegistryString(RegistrySetting.RegistrationCode);
			}
			catch
			{
				// An unreadable or altered registration file makes validation fail rather than
				// fall back to the trial.
				return false;
			}

			// No stored code means trial mode. This still counts as valid, so the trial dates are
			// checked.
			if (registrationCodeStr.Length == 0)
			{
				//No registration code has been entered, so default to demo version.
				App.RegistrationType = Enums.RegistrationType.Demo;
				return true;
			}

			App.RegistrationCode = registrationCodeStr;
			return this.DecodeRegistrationKey(registrationCodeStr);
		}

		/// <summary>
		/// Method to be used in decoding the 16 character registration key supplied by the user.
		/// </summary>
		private bool DecodeRegistrationKey(string regCode)
		{
			// Sixteen characters of five bits each hold exactly the ten decoded bytes, 80 bits in
			// all.
			if( regCode.Length != 16)
				return false;

			// Convert from ASCII string into byte array
			byte[] regCodeBytes = RegistrationCodeToExpandedBytes(regCode);

			// Decode each pair of bytes into a single byte
			byte[] orgCodeBytes = DecodeExpandedBytes(regCodeBytes);

			//Get the first checksum byte (byte 9), we'll compare to this value after computing the actual
			// crc of the first nine bytes
			if (orgCodeBytes[9] != CRC(ref orgCodeBytes, 9))
				return false;

			// Below code designed to find which 3 of the first 9 bytes are used for the License fields. These
			// correspond to bytes at specific offsets in the key array. Since the offsets
			// have been altered to hide the license information, we need to do this first.

			// generate array of indecies into bytes array
			int[] idxArr = new int[3];
			// The two 4-bit fields and the 3-bit field index into the ten decoded bytes. The bytes
			// they pick carry the license check, and the same positions are skipped when the
			// serial number is built.
			idxArr[0] = orgCodeBytes[8] >> 4;			//hi 4 bits of 9th byte
			idxArr[1] = orgCodeBytes[8] & 15;			//lo 4 bits of 9th byte (15 = 0x0F)
			idxArr[2] = orgCodeBytes[7] >> 5;			//top 3 bits of 8th byte

			// extract those specific bytes that are referenced in the index array
			byte[] licenseCodeBytes = new byte[3];
			for (int i=0;i<3;i++)
				licenseCodeBytes[i] = orgCodeBytes[idxArr[i]];

			// check the checksum of those selected bytes
			if (!CheckKey(licenseCodeBytes))
				return false;

			// extract the number of licenses
			int keyLicense = orgCodeBytes[7] & 31;

			// Only a license count of 1 registers. Any other value still passes validation but
			// leaves the software in Demo mode, so the trial checks run.
			if (keyLicense == 1)
				App.RegistrationType = Enums.RegistrationType.Registered;
			else
				App.RegistrationType = Enums.RegistrationType.Demo;

			// reassemble the serial number out of the remaining bytes, which conatin digits of
			// the serial number packed as bcd
			string orgSerialNum = "";
			// Each remaining byte among the first seven gives two digits, high nibble first, so
			// 0x12 adds "1" then "2". With three distinct indices below 7, four bytes remain and
			// make an eight-digit number, which fits an int.
			for (int i=0;i<7;i++)
				if (i != idxArr[0] && i != idxArr[1] && i != idxArr[2])
				{
					orgSerialNum += (byte)(orgCodeBytes[i] >> 4);
					orgSerialNum += (byte)(orgCodeBytes[i] & 15);
				}

			App.SerialNumber = Convert.ToInt32(orgSerialNum);

			return true;
		}

		/// <summary>
		/// Saves a string to a scrambled settings file in the common application data folder.
		/// </summary>
		private void SaveRegistryString(RegistrySetting setting, string val)
		{
			string keyName = GetRegistryKeyName(setting);
			// The unscrambled name has seven leading characters and one trailing character that
			// are not part of the file name. GetRegistryString strips them the same way, so both
			// methods must agree.
			keyName = keyName.Remove(0,7);
			keyName = keyName.Remove(keyName.Length-1,1);
			keyName = App.CommonApplicationDataPath + @"\" + keyName;
			// The old file is deleted first so the new content replaces it completely.
			if (File.Exists(keyName))
				File.Delete(keyName);

			StreamWriter sw = new StreamWriter(keyName);
			// The checksum is appended before scrambling so GetRegistryString can detect an
			// altered file. For example, "abc" is stored as "abc~294" (97 + 98 + 99).
			val += "~" + CheckSum(val).ToString();
			val = Scramble(val, registryValuePassword);
			sw.Write(val);
			sw.Close();

			// Fix up file permissions
			SecurityDescriptor sd;
			// Users get full access so any account can rewrite this shared file later. A failure
			// here is ignored, and the value stays written.
			try
			{
				sd = SecurityDescriptor.GetFileSecurity(keyName,
					SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);
				// Create new DACL based on existing one
				Dacl perms = sd.Dacl;
				
				// New permission
				perms.AddAce(new AceAccessAllowed(new Sid("Users"), AccessType.GENERIC_ALL));

				// Set the new permissions
				sd.SetDacl(perms);
				sd.SetFileSecurity(keyName, SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);
			}
			catch
			{
			}
		}


		/// <summary>
		/// Gets a string from a scrambled settings file in the common application data folder.
		/// </summary>
		private string GetRegistryString(RegistrySetting setting)
		{
			string keyName = this.GetRegistryKeyName(setting);
			keyName = keyName.Remove(0,7);
			keyName = keyName.Remove(keyName.Length-1,1);
			keyName = App.CommonApplicationDataPath + @"\" + keyName;
			// A missing file reads as an empty value, which callers treat as not yet set.
			if (!File.Exists(keyName))
				return "";
			StreamReader sr = new StreamReader(keyName);
			string val = sr.ReadToEnd();
			sr.Close();

			val = Scramble(val, registryValuePassword);
			// A missing separator or a checksum mismatch throws. Callers catch it and report the
			// registration as invalid.
			if (val.IndexOf("~") < 0)
				throw new Exception();
			string[] val_arr = val.Split('~');
			if (Convert.ToInt32(val_arr[1]) == CheckSum(val_arr[0]))
				return val_arr[0];
			else
				throw new Exception();
		}

		/// <summary>
		/// Returns the unscrambled key name that tells which setting to access.
		/// </summary>
		private string GetRegistryKeyName(RegistrySetting setting)
		{
			byte[] keyNameBytes;

			switch (setting)
			{
				case RegistrySetting.RegistrationCode:
					keyNameBytes = Scramble(this.registrationCodeKeyNameBytes, registryKeyNamePasswordBytes);
					break;
				case RegistrySetting.InstallDate:
					keyNameBytes = Scramble(this.installDateKeyNameBytes, registryKeyNamePasswordBytes);
					break;
				default: //RegistrySetting.LastRunDate:
					keyNameBytes = Scramble(this.lastRunDateKeyNameBytes, registryKeyNamePasswordBytes);
					break;
			}				

			return Encoding.ASCII.GetString(keyNameBytes, 0, keyNameBytes.Length);
		}

		/// <summary>
		/// Expands each byte of an array into two bytes that will each only contain
		/// a 5-bit value.  Each 5-bit field is used as an index into a set of the 32 printable ASCII
		/// characters. 
		/// </summary>
		/// <param name="bytes">The bytes that are to be expanded.</param>
		/// <returns>The 16 expanded bytes.</returns>
		private byte[] EncodeExpandedBytes(byte[] bytes)
		{
			byte[] pairs = new byte[16];
			// Ten bytes (80 bits) are packed into sixteen 5-bit values (80 bits). The input must
			// hold at least ten elements.
			pairs[0]  = (byte)(((bytes[5] & 7) << 2) | (bytes[6] >> 6));
			pairs[1]  = (byte)(((bytes[2] & 15) << 1) | (bytes[3] >> 7));
			pairs[2]  = (byte)(((bytes[0] & 7) << 2) | (bytes[1] >> 6));
			pairs[3]  = (byte)((bytes[3] >> 2) & 31);
			pairs[4]  = (byte)(((bytes[1] & 1) << 4) | (bytes[2] >> 4));
			pairs[5]  = (byte)(((bytes[8] & 3) << 3) | (bytes[9] >> 5));
			pairs[6]  = (byte)(bytes[5] >> 3);
			pairs[7]  = (byte)(((bytes[6] & 1) << 4) | (bytes[7] >> 4));
			pairs[8]  = (byte)((bytes[0] >> 3));
			pairs[9]  = (byte)((bytes[6] >> 1) & 31);
			pairs[10] = (byte)(((bytes[3] & 3) << 3) | (bytes[4] >> 5));
			pairs[11] = (byte)(bytes[9] & 31);
			pairs[12] = (byte)(((bytes[7] & 15) << 1) | (bytes[8] >> 7));
			pairs[13] = (byte)((bytes[1] >> 1) & 31);
			pairs[14] = (byte)(bytes[4] & 31);
			pairs[15] = (byte)((bytes[8] >> 2) & 31);

			return pairs;
		}

		/// <summary>
		/// Takes an array of 16 bytes that each containg a value formed from 5-bit longs and converts
		/// each pair of bytes into a single byte.
		/// </summary>
		/// <param name="bytes">An array of 16 bytes to be decoded.</param>
		/// <returns>An array of 10 decoded bytes.</returns>
		private byte[] DecodeExpandedBytes(byte[] bytes)
		{
			byte[] decodedBytes = new byte[10];
			int intermediate;

			// Each decoded byte is rebuilt from the 5-bit fields that EncodeExpandedBytes
			// scattered, so the two methods must change together. Here pairs[8] holds the top five
			// bits of byte 0 and pairs[2] holds the low three.
			intermediate = (bytes[8] << 3) | (bytes[2] >> 2);
			// These loops drop the bits above the eighth, like mod 256. With bytes[4] = 17 and
			// bytes[1] = 0, 17 << 4 = 272 becomes 16.
			while (intermediate > 255)
				intermediate -= 256;
			decodedBytes[0] = (byte)intermediate;

			intermediate = ((bytes[2] << 6) | (bytes[13] << 1) | (bytes[4] >> 4)); 
			while (intermediate > 255)
				intermediate -= 256;
			decodedBytes[1] = (byte)intermediate;

			intermediate = ((bytes[4] << 4) | (bytes[1] >> 1));
			while (intermediate > 255)
				intermediate -= 256;
			decodedBytes[2] = (byte)intermediate;

			intermediate = ((bytes[1] << 7) | (bytes[3] << 2) | (bytes[10] >> 3));
			while (intermediate > 255)
				intermediate -= 256;
			decodedBytes[3] = (byte)intermediate;

			intermediate = ((bytes[10] << 5) | bytes[14]);
			while (intermediate > 255)
				intermediate -= 256;
			decodedBytes[4] = (byte)intermediate;

			intermediate = ((bytes[6] << 3) | (bytes[0] >> 2));
			while (intermediate > 255)
				intermediate -= 256;
			decodedBytes[5] = (byte)intermediate;

			intermediate = ((bytes[0] << 6) | (bytes[9] << 1) | (bytes[7] >> 4));
			while (intermediate > 255)
				intermediate -= 256;
			decodedBytes[6] = (byte)intermediate;

			intermediate = ((bytes[7] << 4) | (bytes[12] >> 1));
			while (intermediate > 255)
				intermediate -= 256;
			decodedBytes[7] = (byte)intermediate;

			intermediate = ((bytes[12] << 7) | (bytes[15] << 2) | (bytes[5] >> 3));
			while (intermediate > 255)
				intermediate -= 256;
			decodedBytes[8] = (byte)intermediate;

			intermediate = ((bytes[5] << 5) | bytes[11]);
			while (intermediate > 255)
				intermediate -= 256;
			decodedBytes[9] = (byte)intermediate;

			return decodedBytes;
		}

		/// <summary>
		/// Checks the selected key bytes for correctness.
		/// </summary>
		private bool CheckKey(byte[] keyBytes)
		{
			// The license bytes pass only when this scaled value from rand floors to the fixed
			// constant. Its input is the negated CRC of the bytes times their sum.
			return Math.Floor(this.rand.UniformRandomNumber((0 - (int)CRC(ref keyBytes, keyBytes.Length)) * this.CheckSum(keyBytes)) * Int32.MaxValue) == 1157865659;	
		}

		/// <summary>
		/// Translates an array of bytes into an ASCII registration code.
		/// </summary>
		/// <param name="expandedBytes">An array of 16 bytes that will be represented with an ASCII character.</param>
		/// <returns>The 16 character registration code.</returns>
		public string ExpandedBytesToRegistrationCode(byte[] expandedBytes)
		{
			byte[] letters;

			letters = new byte[] { (byte)'N', (byte)'X', (byte)'C', (byte)'T', (byte)'6',
									(byte)'K', (byte)'2', (byte)'5', (byte)'A', (byte)'8', (byte)'Q', (byte)'S', (byte)'B',
									(byte)'W', (byte)'Y', (byte)'4', (byte)'7', (byte)'R', (byte)'D', (byte)'G', (byte)'9',
									(byte)'U', (byte)'Z', (byte)'3', (byte)'E', (byte)'M', (byte)'V', (byte)'1', (byte)'H', 
									(byte)'F', (byte)'J', (byte)'P'};

			// This overwrites the caller's array in place. Each value must be 0–31 to index the 32
			// letters.
			for (int i = 0; i < expandedBytes.Length; i++)
				expandedBytes[i] = letters[(int)expandedBytes[i]];

			return Encoding.ASCII.GetString(expandedBytes, 0, expandedBytes.Length);
		}

		/// <summary>
		/// Takes an alphabetical registration code with characters between A and Z
		/// and parses it back into bytes each with a value between 0 and 32.
		/// </summary>
		/// <param name="registrationCode">The registration code to be decoded.</param>
		/// <returns>An array of 16 bytes each with a value between 0 and 32.</returns>
		private byte[] RegistrationCodeToExpandedBytes(string registrationCode)
		{
			byte[] bytes = new byte[] {	26,  3, 32, 83, 14,104, 67, 45,110, 41,
										64,  3, 93,  3, 11, 32, 41, 73, 79, 50,
										43, 86,107, 61, 47, 23, 80, 69,118, 25,
										36, 65, 94, 47,128,100, 76,116, 73, 16,
										106, 93,106,102, 90,113, 39, 29, 79, 27,
										6,  23, 15,  7,  4, 16,  9, 20, 36, 38,
										125, 27,116, 96,  2,  8, 12,  2, 18, 24,
										29, 19, 28, 86, 30,  5, 80, 25,  0, 58,
										31, 10, 17, 11,  3, 21, 26, 13,  1, 14,
										22,112, 72,114, 28, 27, 50, 16, 90,  2,
										117, 10, 53, 72,122, 79, 98, 80, 66,110,
										59, 46, 19,118,103,114, 70, 58,  0, 93, 21,
										30, 26, 40, 87,102, 44, 22};

			// Each ASCII code indexes the table directly, so a character whose code is past the
			// end of the table throws. Non-ASCII characters arrive as '?'.
			byte[] inputBytes = Encoding.ASCII.GetBytes(registrationCode);

			for (int i = 0; i < inputBytes.Length; i++)
				inputBytes[i] = bytes[inputBytes[i]];

			return inputBytes;

		}

		/// <summary>
		/// Performs a cyclic redundancy check (CRC) over a number of data elements, XORing initial data with a seed value. 
		/// </summary>
		/// <param name="dataBytes">The input bytes to be converted.</param>
		/// <param name="length">The number of elements from dataBytes to convert.</param>
		/// <returns>A computed CRC of an array of bytes.</returns>
		private byte CRC(ref byte[] dataBytes, int length)
		{
			int data = 0;
			int i;

			for (int j = 0; j < length; j++)
			{
				data ^= dataBytes[j];

				// This is an 8-bit CRC with polynomial 0x21 and a zero start, shifted eight times
				// per byte. The bit shifted out of the top is dropped by the 0x7F mask. For the
				// single byte 1 the result is 0x21.
				for (i = 1; i <= 8; i++)
				{
					if ((data & 0x080) != (0))
					{
						data &= 0x07F;
						data *= 2;
						data ^= 0x021;
					}
					else
					{
						data &= 0x07F;
						data *= 2;
					}
				}
			}

			return (byte)data;
		}

		/// <summary>
		/// Scrambles the data oit in the given string with the given key.
		/// </summary>
		private string Scramble(string str, string key)
		{
			// With the digit password used here, masks stay below 128 as long as
			// UniformRandomNumber returns values in [0, 1). The scrambled text then survives the
			// ASCII round trip.
			byte[] inputBytes = Encoding.ASCII.GetBytes(str);
			byte[] keyBytes = Encoding.ASCII.GetBytes(key);

			byte[] scrambledData = Scramble(inputBytes, keyBytes);
			return Encoding.ASCII.GetString(scrambledData, 0, scrambledData.Length);
		}

		/// <summary>
		/// A method for scrambling up supplied keyname information.  Small enough logger hackers can
		/// read the keyname if left unchecked.
		/// </summary>
		private byte[] Scramble(byte[] dataBytes, byte[] key)
		{
			int keyIndex = 0, Mask;
			int serIndx = 0;
			byte[] Series = new byte[dataBytes.Length];
	
			dataBytes.CopyTo(Series, 0);

			// Scramble is used both to write and to read, so for a given key it must produce the
			// same mask sequence every time. The masks repeat in groups of three: a random value
			// scaled by a key byte, a key byte plus one, then a random value below 128.
			rand.UniformRandomNumber(0 - CheckSum(key));

			for (int i = 0; i < Series.Length; i++)
			{
				switch (serIndx)
				{
					case (0):
						Mask = (int)(this.rand.UniformRandomNumber() * key[keyIndex] + 1.0);
						keyIndex = (keyIndex == key.Length - 1) ? 0 : keyIndex + 1;
						break;

					case (1):
						Mask = (int)key[keyIndex] + 1;
						keyIndex = (keyIndex == key.Length - 1) ? 0 : keyIndex + 1;
						break;

					default:
						Mask = (int)(this.rand.UniformRandomNumber() * 128.0);
						break;
				}
	
				// Skipping the XOR when the byte already equals the mask keeps that byte from
				// becoming zero. The rule stays its own inverse, because an unchanged byte still
				// equals the same mask when it is unscrambled.
				if (Series[i] != Mask)
					Series[i] = (byte)(Series[i] ^ Mask);

				serIndx = (serIndx == 2) ? 0 : serIndx + 1;
			}

			return Series;
		}

		private int CheckSum(string str)
		{
			int result = 0;
			for (int i = 0; i < str.Length; i++)
				result += Encoding.ASCII.GetBytes(str.Substring(i,1))[0];
			return result;
		}

		private int CheckSum(byte[] str)
		{
			int result = 0;
			for (int i = 0; i < str.Length; i++)
				result += str[i];
			return result;
		}

		#endregion
	}
}
