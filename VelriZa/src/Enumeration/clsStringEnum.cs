/*
 * Lets enum members carry display text in a StringValue attribute, which GetStringValue reads
 * back, falling back to the member name when none is attached.
 */
using System;
using System.Runtime.InteropServices;

namespace VelriZa.Enumeration
{
	[ComVisible(false)]
	public class StringValue : Attribute
	{
		private string _value;

		public StringValue(string value)
		{
			_value = value;
		}

		public string Value
		{
			get { return _value; }
		}
	}

	[ComVisible(false)]
	public static class StringEnum
	{
		public static string GetStringValue(Enum value)
		{
			string output = null;
			Type type = value.GetType();

			StringValue[] stringValues;

			// value must name one declared member; for any other value GetField returns null and
			// this line throws.
			stringValues = type.GetField(value.ToString()).GetCustomAttributes(typeof(StringValue), false) as StringValue[];

			if (stringValues != null && stringValues.Length > 0)
				output = stringValues[0].Value;
			else
				output = value.ToString();

			return output;
		}
	}
}
