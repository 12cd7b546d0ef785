/*
 * Bitwise flag tests and edits on enums backed by int, unboxing both operands to int. Has and Is
 * return false when either unbox fails; Add and Remove rethrow the failure as ArgumentException.
 */
using System;
using System.Runtime.InteropServices;

namespace VelriZa.Enumeration
{
	[ComVisible(false)]
	public static class EnumerationExtensions
	{
		public static bool Has<T>(this System.Enum type, T value)
		{
			try
			{
				// Example: type 5 (1|4) and value 4 give 5 & 4 = 4, which equals value, so true.
				return (((int)(object)type & (int)(object)value) == (int)(object)value);
			}
			catch
			{
				return false;
			}
		}

		public static bool Is<T>(this System.Enum type, T value)
		{
			try
			{
				return (int)(object)type == (int)(object)value;
			}
			catch
			{
				return false;
			}
		}

		public static T Add<T>(this System.Enum type, T value)
		{
			try
			{
				return (T)(object)((int)(object)type | (int)(object)value);
			}
			catch (Exception ex)
			{
				throw new ArgumentException(
					string.Format(
						"Could not append value from enumerated type '{0}'.",
						typeof(T).Name
						), ex);
			}
		}

		public static T Remove<T>(this System.Enum type, T value)
		{
			try
			{
				// Clears value's bits: 5 & ~4 gives 1.
				return (T)(object)((int)(object)type & ~(int)(object)value);
			}
			catch (Exception ex)
			{
				throw new ArgumentException(
					string.Format(
						"Could not remove value from enumerated type '{0}'.",
						typeof(T).Name
						), ex);
			}
		}
	}
}
