/*
 * Keeps the library's licensing state in static fields. The static constructor loads or writes a
 * first-run stamp. Register decrypts an RSA-encoded key, checks that its first two lines match the
 * given name and email, then reads option lines for trial length, expiry date, copy count and
 * product level. On success it can save the key under the current user's registry hive. For
 * LicenseType value 1 with a limited copy count, it also starts a 15-second timer that sends this
 * copy's message over a mailslot and counts matching messages it reads back. registrationLevel is
 * the shared flag that Registered reads and every error path resets to 0.
 */
using System;
using CADImport.CADImportForms;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Globalization;
using Microsoft.Win32;
using B;
using d;

namespace CADImport
{
	/// <summary>
	/// The class Protection is used to register the library.
	/// </summary>
	public abstract class Protection
	{
		/// <summary>
		/// Register reads A0 as the RSA modulus and A1 as the exponent.
		/// </summary>
		private static readonly string
			rkCurHKCU		= @"Software\EvleNia\CADNET15",
			ENCRHexA0		= "RSA_KEY_PART_0_PLACEHOLDER",
			ENCRHexA1		= "RSA_KEY_PART_1_PLACEHOLDER";
		/// <summary>
		/// Set to 1 after a key parses, and set to 0 by any error, by a trial key or when the copy
		/// count runs out.
		/// </summary>
		internal static int
			registrationLevel	= 0;
		internal static int 
			allowedCopies;		
		static MailslotClient
			ms				= new MailslotClient(@"CADImportMailSlot"); 
		static Timer 
			timer			= new Timer(); 
		internal static int 
			RemainingCopies = 0; 
		static string 
			strA0,
			strA1,
			_text			= ""; 
		internal static string
			ProductLevel	= "";
		static HugeIntRsa
			rsa				= new HugeIntRsa();
		/// <summary>
		/// Backing value of LicenseType: 2 makes Register skip key checks, and 1 turns on copy
		/// counting.
		/// </summary>
		internal static int 
		    ref_User		= 1;
		/// <summary>
		/// Latches after the first matching mailslot message, so timer_Tick decrements
		/// RemainingCopies at most once per process.
		/// </summary>
		static bool
		    refined			= false;
		/// <summary>
		/// DateTime(0) means no expiry date.
		/// </summary>
		internal static DateTime 
			ExpiryDate = new DateTime(0);
		static IWin32Window
			_form			= null;

		public static RegForm regForm;
        
		internal static readonly string
			LineSeparator			= "\r\n";
		
		/// <summary>
		/// The first-run stamp is kept in this key's "Attributes" value.
		/// </summary>
		internal static string InstallStampKey = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\CLSID\{E3920ABB-17E1-4DFF-AB72-0F5F01FB7603}\ShellFolder";
		internal static bool
			FloatLicenseEnabled		= false;
		internal static DateTime
			InstallDate				= new DateTime(0);
		internal static int
			TrialDays				= 45;
		/// <summary>
		/// Once a key containing "trial" sets this true, later Register calls never clear it,
		/// because it is only assigned while false.
		/// </summary>
		internal static bool
			IsTrial					= false;

		static Protection()
		{
			LoadInstallDate();
		}

		internal static void LoadInstallDate()
		{
			// Any registry failure is swallowed, leaving InstallDate at DateTime(0).
			try
			{
				// Читаем дату установки
				string t = (string)Microsoft.Win32.Registry.GetValue(InstallStampKey, "Attributes", string.Empty);
				if (string.IsNullOrEmpty(t))
				{
					//определяем и устанавливаем время начала работы
					InstallDate = DateTime.Now;

					// The stamp is ToBinary shifted left two bits and written as hex, and the else
					// branch reverses it; for example 5 is written as "14" and read back as 0x14
					// >> 2 = 5.
					long ll = (InstallDate.ToBinary()) << 2;
					Microsoft.Win32.Registry.SetValue(InstallStampKey, "Attributes", ll.ToString("X"));
				}
				else
				{
					InstallDate = DateTime.FromBinary((long.Parse(t, System.Globalization.NumberStyles.HexNumber)) >> 2);
				}
			}
			catch
			{

			}
		}

		/// <summary>
		/// A set expiry date that is already past, or a clock earlier than the install stamp, both
		/// count as expired, and so does any exception.
		/// </summary>
		internal static bool IsTrialExpired(DateTime t)
		{
			try
			{
				if ((t != new DateTime(0)) && (t < DateTime.Now))
					return true;

				int days = (DateTime.Now - InstallDate).Days;
				// With TrialDays 45, day 44 is still allowed and day 45 is expired, since 45 > 44.
				if (days > TrialDays - 1 || days < 0)
					return true;

				return false;
			}
			catch
			{
				return true;
			}
		}

		/// <summary>
		/// Возвращает или устанавливает лицензию.
		/// </summary>
		public static LicenseType LicenseType
		{
			get { return (LicenseType)ref_User; }
			set { ref_User = (int)value; }
		}

		#region PROPERTIES
		/// <summary>
		/// the program registered
		/// </summary>
		internal static bool Registered
		{
			get { return registrationLevel > 0; }
		}

		private static bool ReturnErrorMessage()
		{
			registrationLevel = 0;
			CADConst.MostrarMensajeEx("Error in the registration key!", "CAD .NET", CADConst.MsgBoxIconEx.Exclamation);
			return false;
		}

		private static bool ReturnErrorMessage(string msg)
		{
			registrationLevel = 0;
			CADConst.MostrarMensajeEx(msg, "CAD .NET", CADConst.MsgBoxIconEx.Exclamation);
			return false;
		}
		#endregion

		/// <summary>
		/// Turns the hex exponent and modulus into big-integer arrays, then encrypts with them.
		/// </summary>
		internal static string RsaEncryptData(string text, string _h, string _n)
		{
			uint[] hN = rsa.HexToHugeInt(_h);
			uint[] nN = rsa.HexToHugeInt(_n);
			return rsa.RSAEncrypt(text, hN, nN, true);
		}
		#region [Registration]
		/// <summary>
		/// Register the program with name, email and key.
		/// </summary>
		/// <param name="name">name</param>
		/// <param name="mail">email</param>
		/// <param name="key">key</param>
		/// <param name="addToReg">Add the key and registration information to the registry.</param>
		/// <returns>true if the decode was returned successfully</returns>
		public static bool Register(string name, string mail, string key, bool addToReg)
		{
			ArrayList al = new ArrayList();
			al.Add(name);
			al.Add(mail);
			return Register(key, al, addToReg);
		}

		/// <summary>
		///  Register the program with key and array of registration information.
		/// </summary>
		/// <param name="val">key</param>
		/// <param name="regData">array with the name and email</param>
		/// <param name="addToReg">Add the key and registration information to the registry.</param>
		/// <returns>true if the decode was returned successfully</returns>
		public static bool Register(string val, ArrayList regData, bool addToReg)
		{
			// With ref_User 2 and addToReg, the key is only saved and false is returned; the inner
			// test is always true at this point.
			if ((ref_User == 2) & addToReg)
			{
				if (addToReg) AddDataToRegistry(val, regData);
				return false;
			}

			if (regData == null)
				return ReturnErrorMessage();
			if (regData.Count < 2)
				return ReturnErrorMessage();

			uint[] exponent = new uint[64];
			uint[] modulus = new uint[64];
			string regKey;
			try
			{
				exponent = rsa.HexToHugeInt(ENCRHexA1);
				modulus = rsa.HexToHugeInt(ENCRHexA0);
				regKey = rsa.RSADecrypt(val, exponent, modulus, true);
			}
			catch
			{
				return ReturnErrorMessage();
			}
			
			// This local hides the static _text. It builds the expected prefix: name, CRLF, email,
			// CRLF.
			string _text = System.Convert.ToString(regData[0]) + LineSeparator
				+ System.Convert.ToString(regData[1]) + LineSeparator;
			string line = regKey;
			int	pos	= line.IndexOf(LineSeparator);
			if (pos == -1)
				return ReturnErrorMessage();
			// Taking pos + 2 keeps the CRLF, so the decrypted name and email match the layout of
			// _text; the match ignores case.
			string __text = line.Substring(0, pos + 2);
			line = line.Remove(0, pos + 2);
			pos = line.IndexOf(LineSeparator);
			if (pos == -1)
				return ReturnErrorMessage();
			string email = line.Substring(0, pos + 2);
			string _tmp = __text + email;
			if (_text.ToLower(CultureInfo.InvariantCulture) != _tmp.ToLower(CultureInfo.InvariantCulture))
				return ReturnErrorMessage();
			//делаем заправку массива
			ArrayList RecAL = new ArrayList();
			// Each pass drops the previous line and its CRLF, then collects the next line up to a
			// CRLF. For "email\r\n10\r\nl\r\n" this yields "10" and "l"; a last line with no CRLF
			// is not collected.
			while (line != "")
			{
				line = line.Remove(0, pos + 2);
				pos = line.IndexOf(LineSeparator);
				if (pos == -1)
					break;
				RecAL.Add(line.Substring(0, pos));
			}
			//читаем настройки
			registrationLevel = 1;
			allowedCopies = 1;
			ExpiryDate = new DateTime(0); 
			ProductLevel = "";
			try
			{
				if (RecAL.Count > 0)
				{
					string key1;
					foreach (var t in RecAL)
					{
						key1 = (string)t;
						if (key1.Trim() == "") continue;
						// "trial(30)" sets TrialDays to 30, and a failed parse sets it to 0. An
						// all-digit line sets allowedCopies, a line with '/' is read as an en-US
						// date, and "l" or "p" set ProductLevel.
						if (!IsTrial)
							IsTrial = key1.Contains("trial");
						if (IsTrial && key1.Contains("trial("))
						{
							key1 = key1.Replace("trial(", "").Replace(")", "");
							Int32.TryParse(key1, out TrialDays);
							continue;
						}
						// Despite its name, this stays true only when every character is a digit.
						bool containsLetter = true;
						for (int i = 0; i < key1.Length; i++)
							if (!char.IsNumber(key1, i)) { containsLetter = false; break; }

						if (key1.IndexOf('/') != -1)
							ExpiryDate = Convert.ToDateTime(key1, new CultureInfo("en-US"));
						if (containsLetter)
							allowedCopies = Convert.ToInt32(key1);

						if (key1 == "l")
							ProductLevel = CADConst.RunTimeLicence;
						if (key1 == "p")
							ProductLevel = CADConst.Plataforma;
					}
					//
					if (IsTrial)
					{
						// A trial key clears the level, but Register still goes on to return true.
						ProductLevel = "";
						registrationLevel = 0;
					}
				}
			}
			catch
			{
				return ReturnErrorMessage();
			}
			// The check fails in a later year or month with the generic message, and on or after
			// the expiry day in the same month with the expiry message.
			if (ExpiryDate != new DateTime(0))
			{//check time date
				DateTime dt = DateTime.Now;
				if (dt.Year > ExpiryDate.Year)
					return ReturnErrorMessage();
				else
					if (dt.Year == ExpiryDate.Year)
					{
						if (dt.Month > ExpiryDate.Month)
							return ReturnErrorMessage();
						else
							if ((dt.Month == ExpiryDate.Month) && (dt.Day >= ExpiryDate.Day))
								return ReturnErrorMessage("The license expired!");
					}
			}
			//save key
			RegData = ((string)regData[0]) + "\r\n" + ((string)regData[1]);
			// RegData, set just above, now holds name CRLF email, and strA0/strA1 below are built
			// from it.
			if (addToReg)
				AddDataToRegistry(val, regData);
			// Both strings are the registration text, the key, CRLF, then "_" + tag + "_" +
			// machine name; ChkMess later splits them at the last '_'.
			if (ref_User == 1)
				if (allowedCopies != int.MaxValue)
				{
					RemainingCopies = allowedCopies;
					strA0 = "CADImportBrd";
					strA1 = "CADImportRes";
					strA0 = _text + val + LineSeparator + "_" + strA0 + "_" + Environment.MachineName;
					strA1 = _text + val + LineSeparator + "_" + strA1 + "_" + Environment.MachineName;
					timer.Interval = 15000;
					timer.Tick += timer_Tick;
					timer.Start();
					SendPrimaryMessage();
				}
			return true;
		}

		/// <summary>
		/// Gets or sets the registration information as the string. 
		/// Used to overload the Register function.
		/// </summary>
		public static string RegData
		{
			// An empty or null value reads as "trial".
			get
			{
				if (_text == string.Empty || _text == null)
					return "trial";
				return _text;
			}
			set { _text = value; }
		}

		/// <summary>
		/// Closes the application 
		/// </summary>
		public static void CloseApplication()
		{
			// Only stops the copy-counting timer.
			timer.Stop();
		}

		internal static void SendMailSlotMessage(string str)
		{
			if (ms == null)
				return;
			StringBuilder sb = new StringBuilder();
			sb.Append(str);
			ms.Write(sb, true, null);
		}

		internal static void SendMailSlotMessageTo(string str, string info)
		{
			if (ms == null)
				return;
			StringBuilder sb = new StringBuilder();
			sb.Append(str);
			ms.Write(sb, false, info);
		}

		internal static void SendPrimaryMessage()
		{
			SendMailSlotMessage(strA0);
		}

		/// <summary>
		/// For another machine, forwards strA1 to it; for this machine, gives back one count.
		/// </summary>
		internal static void NotifyCopyReleased(string machineName)
		{
			string current = Environment.MachineName;
			if (machineName != current)
			{
				SendMailSlotMessageTo(strA1, machineName);
				return;
			}
			RemainingCopies -= 1;
		}

		/// <summary>
		/// Returns the text after the last '_' and puts the text before it in machineName. For
		/// example, "a_X_HOST" gives "HOST" and "a_X"; a string with no '_' makes Remove(-1) throw.
		/// </summary>
		static string ChkMess(string str, out string machineName)
		{
			int pos = str.LastIndexOf('_');
			string answ = str.Substring(pos + 1, str.Length - pos - 1);
			machineName = str.Remove(pos);
			return answ;
		}


		/// <summary>
		/// Reads at most one mailslot message per tick and compares everything before its last '_'
		/// with the same part of strA0.
		/// </summary>
		static void timer_Tick(object sender, EventArgs e)
		{
			// Read the information from mailslot
			StringBuilder sb = null;
			sb = ms.Read();
			if (sb != null)
				if (sb.Length != 0)
				{
					string message = sb.ToString();
					string machineName = "";
					ChkMess(message, out machineName);
					string s_mess = "";
					ChkMess(strA0, out s_mess);
					if (machineName.Contains(s_mess) && !refined)
					{
						refined = true;
						RemainingCopies -= 1;
						// Reaching -1 means no copies remain, so registration is cleared and the
						// application exits.
						if (RemainingCopies == -1)
						{
							registrationLevel = 0;
							CADConst.MostrarMensajeEx("The number of permitted application's copies is exceeded!", @"CAD .NET - copies is exceeded", CADConst.MsgBoxIconEx.Exclamation);
							Application.Exit();
						}
					}
				}
		}

		/// <summary>
		/// Add the key and registration information to the registry.
		/// </summary>
		/// <param name="val">Key</param>
		/// <param name="regData">Registration Information</param>
		public static void AddDataToRegistry(string val, ArrayList regData)
		{
			// Opens or creates the key, then writes Key, User and EMail.
			RegistryKey rk = Registry.CurrentUser.CreateSubKey(rkCurHKCU);
			rk.SetValue("Key", val);
			rk.SetValue("User", regData[0]);
			rk.SetValue("EMail", regData[1]);
			rk.Close();
		}
		/// <summary>
		/// Gets the key and registration information from the registry.
		/// </summary>
		/// <returns>The list with registration information</returns>
		public static ArrayList GetDataFromRegistry()
		{
			RegistryKey rk;		
			rk = Registry.CurrentUser.OpenSubKey(rkCurHKCU);

			if (rk == null)
				return null;
			ArrayList AL = new ArrayList();
			object val;
			val = rk.GetValue("Key"); if (val != null) AL.Add(val);
			val = rk.GetValue("User"); if (val != null) AL.Add(val);
			val = rk.GetValue("EMail"); if (val != null) AL.Add(val);
			// UseFloatLic is an optional fourth entry; with fewer than three values found, null is
			// returned.
			val = rk.GetValue("UseFloatLic"); if (val != null) AL.Add(val);
			rk.Close();
			if (AL.Count < 3)
				return null;
			else
				return AL;
		}

		/// <summary>
		/// Removes the key and registration information from the registry.
		/// </summary>
		public static void RemoveRegInfo()
		{
			RemoveDataFromRegistry();
			registrationLevel = 0;
		}

		/// <summary>
		/// Removes the key and registration information from the registry.
		/// </summary>
		public static void RemoveDataFromRegistry() 
		{
			RegistryKey rk = Registry.CurrentUser.OpenSubKey(rkCurHKCU);
			if (rk != null)
			{
				rk.Close();
				// The handle is closed before the whole subtree is deleted.
				Registry.CurrentUser.DeleteSubKeyTree(rkCurHKCU);
			}
		}

		/// <summary>
		/// Register the program
		/// </summary>
		/// <param name="form">Form </param>
		public static void Register(IWin32Window form)
		{
			_form = form;
			if (ref_User == 2)
				return ;
			ArrayList al;
			al = GetDataFromRegistry();
			if (al == null)
				return;
			string key;
			// The first entry is the key, and the rest (user, email and the optional float flag)
			// become regData; addToReg is false, so nothing is written back.
			key = Convert.ToString(al[0]);
			al.RemoveAt(0);
			Register(key, al, false);
		}
		#endregion 
	}
}
