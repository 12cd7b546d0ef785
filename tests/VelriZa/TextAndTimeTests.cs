/*
 * Tests cover date helpers, enum helpers, list and string extensions, and the validation regex
 * lookup. Time-zone conversion is checked with IANA ids in both directions, and rounding both to
 * the nearest whole step in minutes and up to a TimeSpan step. The enum extensions are checked on
 * an int-backed flags enum and on a byte-backed one, where they behave differently.
 * ListToDataTable, SplitByLength and IsValid are each checked on ordinary input and on one failing
 * or edge input.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using VelriZa.Date_Time;
using VelriZa.Enumeration;
using VelriZa.Helpers;
using VelriZa.Strings;
using VelriZa.Validation;
using Xunit;

namespace VelriZa.Tests
{
    /// <summary>
    /// Time-zone conversion and rounding, enum helpers, list conversion, string splitting and the
    /// key filter.
    /// </summary>
    public class TextAndTimeTests
    {
        /// <summary>
        /// A byte-backed flags enum drives the non-int path of the enum extensions.
        /// </summary>
        [Flags]
        private enum enmByteFlags : byte { A = 1, B = 2 }

        [Fact]
        public void TimeZones_IanaIds_BothWays()
        {
            // Berlin is UTC+1 in January, so 12:00 UTC becomes 13:00; DateTime equality compares
            // ticks only, so the result's Kind is not checked.
            Assert.Equal(new DateTime(2024, 1, 15, 13, 0, 0), clsDateTimeHelpers.ConvertDateTimeFromUTC(new DateTime(2024, 1, 15, 12, 0, 0, DateTimeKind.Utc), "Europe/Berlin"));
            // The local value's Kind is ignored: it is read as a time in the named zone (EDT here).
            Assert.Equal(new DateTime(2024, 7, 1, 12, 0, 0, DateTimeKind.Utc), clsDateTimeHelpers.ConvertDateTimeToUTC(new DateTime(2024, 7, 1, 8, 0, 0, DateTimeKind.Local), "America/New_York"));
            // An unknown zone id surfaces as TimeZoneNotFoundException rather than being caught.
            Assert.Throws<TimeZoneNotFoundException>(() => clsDateTimeHelpers.ConvertDateTimeFromUTC(DateTime.UtcNow, "Nowhere/Atlantis"));
        }

        [Fact]
        public void RoundNearest_DownAndUp()
        {
            // At exactly 7:30 into a 15-minute step the value rounds down; 10:08 (past the
            // midpoint) rounds up to 10:15.
            Assert.Equal(new DateTime(2024, 3, 5, 10, 0, 0), clsDateTimeHelpers.RoundNearest(new DateTime(2024, 3, 5, 10, 7, 30), 15));
            Assert.Equal(new DateTime(2024, 3, 5, 10, 15, 0), clsDateTimeHelpers.RoundNearest(new DateTime(2024, 3, 5, 10, 8, 0), 15));
            // On the hour the seconds are dropped too.
            Assert.Equal(new DateTime(2024, 3, 5, 10, 0, 0), clsDateTimeHelpers.RoundNearest(new DateTime(2024, 3, 5, 10, 0, 45), 15));
        }

        [Fact]
        public void RoundUp_ToStep_ExactStays()
        {
            TimeSpan tsStep = TimeSpan.FromMinutes(15);

            // One second past 10:00 already rounds up to 10:15, while a value already on a step
            // boundary is returned unchanged.
            Assert.Equal(new DateTime(2024, 3, 5, 10, 15, 0), clsDateTimeHelpers.RoundUp(new DateTime(2024, 3, 5, 10, 0, 1), tsStep));
            Assert.Equal(new DateTime(2024, 3, 5, 10, 15, 0), clsDateTimeHelpers.RoundUp(new DateTime(2024, 3, 5, 10, 15, 0), tsStep));
        }

        [Fact]
        public void StringEnum_AttributeNameOrThrows()
        {
            // NUMERIC maps to the regex "[\\d]"; DayOfWeek.Friday, a framework enum, yields its
            // member name.
            Assert.Equal("[\\d]", StringEnum.GetStringValue(clsValidation.DataTypes.NUMERIC));
            Assert.Equal("Friday", StringEnum.GetStringValue(DayOfWeek.Friday));
            // A value with no defined member, such as 42, ends in NullReferenceException.
            Assert.Throws<NullReferenceException>(() => StringEnum.GetStringValue((DayOfWeek)42));
        }

        [Fact]
        public void EnumerationExtensions_IntFlags()
        {
            FileAttributes enmAttributes = FileAttributes.ReadOnly | FileAttributes.Hidden;

            Assert.True(enmAttributes.Has(FileAttributes.Hidden));
            Assert.False(enmAttributes.Has(FileAttributes.System));
            // Has needs every bit of the mask: System is not set, so Hidden|System fails.
            Assert.False(enmAttributes.Has(FileAttributes.Hidden | FileAttributes.System));
            Assert.True(FileAttributes.Hidden.Is(FileAttributes.Hidden));
            // Is tests for exact equality, so ReadOnly|Hidden is not Hidden.
            Assert.False(enmAttributes.Is(FileAttributes.Hidden));
            Assert.Equal(enmAttributes | FileAttributes.System, enmAttributes.Add(FileAttributes.System));
            Assert.Equal(FileAttributes.ReadOnly, enmAttributes.Remove(FileAttributes.Hidden));
        }

        [Fact]
        public void EnumerationExtensions_NonIntUnderlying()
        {
            enmByteFlags enmFlags = enmByteFlags.A | enmByteFlags.B;

            // With a byte underlying type, Has and Is return false even for a set bit or the value
            // itself, and Add and Remove throw ArgumentException.
            Assert.False(enmFlags.Has(enmByteFlags.A));
            Assert.False(enmFlags.Is(enmFlags));
            Assert.Throws<ArgumentException>(() => enmFlags.Add(enmByteFlags.A));
            Assert.Throws<ArgumentException>(() => enmFlags.Remove(enmByteFlags.A));
        }

        [Fact]
        public void ListToDataTable_ColumnPerPropertyRowPerItem()
        {
            IList<KeyValuePair<string, int>> lstItems = new List<KeyValuePair<string, int>> { new KeyValuePair<string, int>("a", 1), new KeyValuePair<string, int>("b", 2) };

            DataTable tbl = lstItems.ListToDataTable();

            // One column per public property, in declaration order, typed by the property type.
            Assert.Equal(new[] { "Key", "Value" }, tbl.Columns.Cast<DataColumn>().Select(dc => dc.ColumnName));
            Assert.Equal(typeof(int), tbl.Columns["Value"].DataType);
            Assert.Equal(2, tbl.Rows.Count);
            Assert.Equal("b", tbl.Rows[1]["Key"]);
            Assert.Equal(2, tbl.Rows[1]["Value"]);
            // A null list is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => ((IList<string>)null).ListToDataTable());
            // A nullable property gets a column of its value type, and a null is stored as DBNull.
            DataTable tblNullable = new List<KeyValuePair<string, int?>> { new KeyValuePair<string, int?>("c", null) }.ListToDataTable();
            Assert.Equal((typeof(int), (object)DBNull.Value), (tblNullable.Columns["Value"].DataType, tblNullable.Rows[0]["Value"]));
        }

        [Fact]
        public void SplitByLength_ChunksAndNegative()
        {
            // Seven characters in chunks of three give 3, 3 and a final chunk of 1.
            Assert.Equal(new[] { "abc", "def", "g" }, "abcdefg".SplitByLength(3));
            // ToList enumerates the result, so the check holds whether the length is validated
            // eagerly or on enumeration.
            Assert.Throws<ArgumentOutOfRangeException>(() => "abc".SplitByLength(-1).ToList());
        }

        [Fact]
        public void IsValid_RegexPerKey()
        {
            // Runs here without Windows Forms: IsValid touches no WinForms type.
            Assert.True(clsValidation.IsValid(clsValidation.DataTypes.HEX, "F"));
            // "F" is a hex digit and "G" is not, so only the first matches the HEX pattern.
            Assert.False(clsValidation.IsValid(clsValidation.DataTypes.HEX, "G"));
        }
    }
}
