/*
 * Builds a list of column descriptions from a mapped type's attributes and finds entries by column
 * or property name. Add runs two passes: first Field attributes that have an attached view, then
 * standalone FieldView attributes. The second pass skips any FieldView that already has a Field.
 */
using System;
using System.Collections.Generic;
using Market.Lib.Persistence.Database.Map;

namespace Market.Lib.Persistence.Database.Engine
{
    public class DataDictionary : List<ColumnInfo>
    {
        public void Add(Type type)
        {
            foreach (Field f in DatabaseUtils.GetFields<Field>(type, null))
            {
                if (f.View != null)
                {
                    // Keyed by the column name, with the property name kept in AtributoObjOrigem.
                    ColumnInfo info = new ColumnInfo(f.Name, f.View.DisplayText, f.Description, f.DataType, f.View.DisplayTextImp, f.View.DisplayFormat, type);
                    info.AtributoObjOrigem = f.PropertyName;
                    Add(info);
                }
            }
            foreach (FieldView f in DatabaseUtils.GetFields<FieldView>(type, null))
            {
                if (f.Field == null)
                {
                    ColumnInfo info = new ColumnInfo(f.PropertyName, f.DisplayText, f.Description, f.DataType, f.DisplayTextImp, f.DisplayFormat, type);
                    info.AtributoObjOrigem = f.PropertyName;
                    Add(info);
                }
            }
        }

        /// <summary>
        /// Returns the first entry in insertion order whose FieldName or AtributoObjOrigem exactly
        /// equals fieldName (case-sensitive), or null if none match.
        /// </summary>
        public ColumnInfo GetColumnInfo(String fieldName)
        {
            for(int i = 0; i < this.Count; i++ )
            {
                if (fieldName.Equals(this[i].FieldName) || fieldName.Equals(this[i].AtributoObjOrigem))
                    return this[i];
            }
            return null;
        }
    }
}
