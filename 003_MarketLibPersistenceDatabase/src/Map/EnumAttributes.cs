/*
 * Attributes for enums: the header one holds three display flags for the whole enum, and the field
 * one gives each member a display text and an optional value.
 */
using System;
namespace Market.Lib.Persistence.Database.Map
{
    [AttributeUsage(AttributeTargets.Enum)]
    public class EnumHeaderAttribute : Attribute
    {
        public bool VisibleColumnValue { get; set; }

        public bool AutoSearchColumnValue { get; set; }

        public bool DisplayMemberValue { get; set; }

        public EnumHeaderAttribute(bool visibleColumnValue = false, bool autoSearchColumnValue = false, bool displayMemberValue = false)
        {
            this.VisibleColumnValue = visibleColumnValue;
            this.AutoSearchColumnValue = autoSearchColumnValue;
            this.DisplayMemberValue = displayMemberValue;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class EnumAttribute : Attribute
    {
        public string DisplayText { get; set; }

        public object Value { get; set; }

        public EnumAttribute() { }

        /// <summary>
        /// Value defaults to null, so a member can carry display text alone.
        /// </summary>
        public EnumAttribute(string displayText, object value = null)
        {
            this.DisplayText = displayText;
            this.Value = value;
        }
    }
}
