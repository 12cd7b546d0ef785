/*
 * Key-press helpers for Windows Forms input. KeyToString turns a KeyEventArgs into the text the
 * key represents, and IsValid tests that text against the character class attached to a DataTypes
 * member. IsNavigation reports whether the key is one of the listed editing and movement keys.
 */
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using VelriZa.Enumeration;

namespace VelriZa.Validation
{
	[ComVisible(false)]
	public static class clsValidation
	{
		/// <summary>
		/// Each StringValue is a regex character class matching one allowed character; for example
		/// DATE accepts digits, / and -, and HEX accepts digits and a to f in either case.
		/// </summary>
		public enum DataTypes
		{
			[StringValue("")]
			NONE,
			[StringValue("[a-zA-Z]")]
			ALPHA,
			[StringValue(@"[a-zA-Z\d]")]
			ALPHA_NUMERIC,
			[StringValue(@"[\d/\-]")]
			DATE,
			[StringValue(@"[\d\.\-]")]
			DOUBLE_NUMERIC,
			[StringValue("[\\d\\w\\.@_\\-]")]
			EMAIL,
			[StringValue(@"[\da-fA-F]")]
			HEX,
			[StringValue(@"[\d]")]
			NUMERIC,
			[StringValue(@"[\d\-]")]
			PHONE,
			[StringValue(@"[\d:]")]
			TIME
		}



		public static bool IsNavigation(KeyEventArgs e)
		{
			bool blnReturn = false;

			switch (e.KeyCode)
			{
				// Backspace, Delete, Escape, Enter and the arrow, Home and End keys count as
				// navigation; every other key returns false.
				case Keys.Back:
				case Keys.Delete:
				case Keys.Down:
				case Keys.End:
				case Keys.Escape:
				case Keys.Home:
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Return:
					blnReturn = true;
					break;
				default:
					break;
			}

			return blnReturn;
		}

		public static bool IsValid(DataTypes dt, string key)
		{
			string strRegex = StringEnum.GetStringValue(dt);
			// A new Regex is built on each call. IsMatch is unanchored, so a multi-character key
			// passes when any one character fits: KeyToString gives "F1" for the F1 key, and
			// NUMERIC matches its 1.
			Regex regexObj = new Regex(strRegex);

			return regexObj.IsMatch(key);
		}

		public static string KeyToString(KeyEventArgs e)
		{
			string strReturn = string.Empty;

			switch (e.KeyCode)
			{
				case Keys.NumPad0:
				case Keys.D0:
					// Numeric keypad digits ignore Shift; top-row digits give the shifted symbol
					// when Shift is held, as on a US layout.
					if(e.KeyCode == Keys.NumPad0 || (e.KeyCode == Keys.D0 && !e.Shift))
					{
						strReturn = "0";
					}
					else
					{
						strReturn = ")";
					}
					break;
				case Keys.NumPad1:
				case Keys.D1:
					if (e.KeyCode == Keys.NumPad1 || (e.KeyCode == Keys.D1 && !e.Shift))
					{
						strReturn = "1";
					}
					else
					{
						strReturn = "!";
					}
					break;
				case Keys.NumPad2:
				case Keys.D2:
					if (e.KeyCode == Keys.NumPad2 || (e.KeyCode == Keys.D2 && !e.Shift))
					{
						strReturn = "2";
					}
					else
					{
						strReturn = "@";
					}
					break;
				case Keys.NumPad3:
				case Keys.D3:
					if (e.KeyCode == Keys.NumPad3 || (e.KeyCode == Keys.D3 && !e.Shift))
					{
						strReturn = "3";
					}
					else
					{
						strReturn = "#";
					}
					break;
				case Keys.NumPad4:
				case Keys.D4:
					if (e.KeyCode == Keys.NumPad4 || (e.KeyCode == Keys.D4 && !e.Shift))
					{
						strReturn = "4";
					}
					else
					{
						strReturn = "$";
					}
					break;
				case Keys.NumPad5:
				case Keys.D5:
					if (e.KeyCode == Keys.NumPad5 || (e.KeyCode == Keys.D5 && !e.Shift))
					{
						strReturn = "5";
					}
					else
					{
						strReturn = "%";
					}
					break;
				case Keys.NumPad6:
				case Keys.D6:
					if (e.KeyCode == Keys.NumPad6 || (e.KeyCode == Keys.D6 && !e.Shift))
					{
						strReturn = "6";
					}
					else
					{
						strReturn = "^";
					}
					break;
				case Keys.NumPad7:
				case Keys.D7:
					if (e.KeyCode == Keys.NumPad7 || (e.KeyCode == Keys.D7 && !e.Shift))
					{
						strReturn = "7";
					}
					else
					{
						strReturn = "&";
					}
					break;
				case Keys.NumPad8:
				case Keys.D8:
					if (e.KeyCode == Keys.NumPad8 || (e.KeyCode == Keys.D8 && !e.Shift))
					{
						strReturn = "8";
					}
					else
					{
						strReturn = "*";
					}
					break;
				case Keys.NumPad9:
				case Keys.D9:
					if (e.KeyCode == Keys.NumPad9 || (e.KeyCode == Keys.D9 && !e.Shift))
					{
						strReturn = "9";
					}
					else
					{
						strReturn = "(";
					}
					break;
				case Keys.Space:
					strReturn = " ";
					break;
				// Keypad operator keys map to their symbol regardless of Shift.
				case Keys.Add:
					strReturn = "+";
					break;
				case Keys.Subtract:
					strReturn = "-";
					break;
				case Keys.Multiply:
					strReturn = "*";
					break;
				case Keys.Divide:
					strReturn = "/";
					break;
				case Keys.Decimal:
					strReturn = ".";
					break;
				case Keys.Separator:
					strReturn = "-";
					break;
				case Keys.OemMinus:
					// Punctuation keys return the unshifted character, or the shifted one when
					// Shift is held.
					if (!e.Shift)
					{
						strReturn = "-";
					}
					else
					{
						strReturn = "_";
					}
					break;
				case Keys.OemQuestion:
					if(!e.Shift)
					{
						strReturn = "/";
					}
					else
					{
						strReturn = "?";
					}
					break;
				case Keys.Oemtilde:
					if (!e.Shift)
					{
						strReturn = "`";
					}
					else
					{
						strReturn = "~";
					}
					break;
				case Keys.OemOpenBrackets:
					if (!e.Shift)
					{
						strReturn = "[";
					}
					else
					{
						strReturn = "{";
					}
					break;
				// OemBackslash gives a backslash whether or not Shift is held.
				case Keys.OemBackslash:
					strReturn = "\\";
					break;
				case Keys.OemCloseBrackets:
					if (!e.Shift)
					{
						strReturn = "]";
					}
					else
					{
						strReturn = "}";
					}
					break;
				case Keys.OemPipe:
					if (!e.Shift)
					{
						strReturn = "\\";
					}
					else
					{
						strReturn = "|";
					}
					break;
				case Keys.OemSemicolon:
					if (!e.Shift)
					{
						strReturn = ";";
					}
					else
					{
						strReturn = ":";
					}
					break;
				case Keys.OemQuotes:
					if (!e.Shift)
					{
						strReturn = "'";
					}
					else
					{
						strReturn = "\"";
					}
					break;
				case Keys.Oemcomma:
					if (!e.Shift)
					{
						strReturn = ",";
					}
					else
					{
						strReturn = "<";
					}
					break;
				case Keys.OemPeriod:
					if (!e.Shift)
					{
						strReturn = ".";
					}
					else
					{
						strReturn = ">";
					}
					break;
				case Keys.Oemplus:
					if (!e.Shift)
					{
						strReturn = "+";
					}
					else
					{
						strReturn = "=";
					}
					break;
				default:
					// Any other key, letters included, becomes its Keys name, so A gives "A" with
					// or without Shift and F5 gives "F5".
					KeysConverter kc = new KeysConverter();
					strReturn = kc.ConvertToString(e.KeyCode);
					break;
			}

			return strReturn;
		}
	}
}
