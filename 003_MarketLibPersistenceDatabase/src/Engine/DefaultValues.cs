/*
 * Looks up per-field defaults by name and applies their flags, and their values, to fields or
 * field/value pairs.
 */
using System;
using System.Collections.Generic;
using Market.Lib.Persistence.Database.Map;

namespace Market.Lib.Persistence.Database.Engine
{
    public class DefaultValues : List<DefaultValue>
    {
        /// <summary>
        /// Compares upper-cased names, so "Price" matches "PRICE"; returns the first match, or
        /// null.
        /// </summary>
        public DefaultValue GetDefaultValue(String fieldName)
        {
            fieldName = fieldName.ToUpper();
            foreach (DefaultValue def in this)
            {
                if (fieldName.Equals(def.FieldName.ToUpper()))
                    return def;
            }
            return null;
        }

        public void ConfigureField(Field field, DefaultValue def)
        {
            if (def != null)
            {
                def.ConfigureField(field);
            }
        }

        public void ConfigureField(Field field)
        {
            ConfigureField(field, GetDefaultValue(field.Name));
        }

        /// <summary>
        /// KeyValuePair is immutable, so the pair is replaced through ref; the value is swapped
        /// only when the default's Value is non-null, but its flags are applied either way.
        /// </summary>
        public void ConfigureField(ref KeyValuePair<Field, Object> item)
        {
            DefaultValue def = GetDefaultValue(item.Key.Name);
            if (def != null)
            {
                if (def.Value != null)
                    item = new KeyValuePair<Field, Object>(item.Key, def.Value);
                ConfigureField(item.Key, def);
            }
        }
    }
}
