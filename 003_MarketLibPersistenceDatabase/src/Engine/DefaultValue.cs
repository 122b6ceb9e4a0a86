/*
 * Holds a default value and the flags for one field name.
 */
using System;
using Market.Lib.Persistence.Database.Map;

namespace Market.Lib.Persistence.Database.Engine
{
    public class DefaultValue
    {
        public String FieldName { get; set; }
        public Object Value { get; set; }
        public FieldFlags FieldFlags { get; set; }

        public DefaultValue()
        {
            FieldFlags = FieldFlags.None;
        }

        public DefaultValue(String fieldName, Object value, FieldFlags fieldFlags = FieldFlags.None)
            : this()
        {
            FieldName = fieldName;
            Value = value;
            FieldFlags = fieldFlags;
        }

        /// <summary>
        /// ORs its flags into field.Flags, so it can add flags but never clears ones already set;
        /// with None the field is unchanged.
        /// </summary>
        public void ConfigureField(Field field)
        {
            field.Flags |= FieldFlags;
        }
    }
}
