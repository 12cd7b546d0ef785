/*
 * Describes one configurable setting as plain strings: a name, its minimum, maximum, default and
 * step values, a display format and tooltip text, plus a SettingTypes tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ESetIII.Classes.BaseClasses
{
    public sealed class clsControlSetting
    {
        #region Constructors

        /// <summary>
        /// All string properties start as empty strings rather than null. SettingType starts as
        /// NONE, so an untouched instance reads as having no type.
        /// </summary>
        public clsControlSetting()
        {
            Name = string.Empty;
            Minimum = string.Empty;
            Maximum = string.Empty;
            Default = string.Empty;
            Step = string.Empty;
            Format = string.Empty;
            ToolTip = string.Empty;
            SettingType = clsControlSetting.SettingTypes.NONE;
        }

        #endregion

        #region Enums

        /// <summary>
        /// NONE is set to 0, so an unassigned SettingTypes value equals NONE. ALL, PHASE and GROUND
        /// follow as 1, 2 and 3.
        /// </summary>
        public enum SettingTypes
        {
            NONE = 0,
            ALL,
            PHASE,
            GROUND
        }

        #endregion

        #region Properties

        public string Name { get; set; }
        public string Minimum { get; set; }
        public string Maximum { get; set; }
        public string Default { get; set; }
        public string Step { get; set; }
        public string Format { get; set; }
        public string ToolTip { get; set; }
        public clsControlSetting.SettingTypes SettingType { get; set; }

        #endregion
    }
}
