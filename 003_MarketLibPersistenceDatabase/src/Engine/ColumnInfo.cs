/*
 * Describes one displayable column: its field name, caption, tooltip, data type, numeric format
 * and a short caption for printing. The constructors turn null text into empty strings and give
 * Decimal and Double columns a number format. An empty tooltip falls back to the caption.
 * DataDictionary builds these from mapped types and later finds them by FieldName or
 * AtributoObjOrigem.
 */
using System;
using Market.Lib.Persistence.Database.Map;

namespace Market.Lib.Persistence.Database.Engine
{
    public class ColumnInfo
    {
        public enum TypeValueColumn { None, Lookup, DsLookup };

        /// <summary>
        /// Default display format, applied only to Decimal and Double columns.
        /// </summary>
        private const string FORMAT_DEFAULT = "###,###,##0.00";

        /// <summary>
        /// Starts empty in every constructor; DataDictionary fills it with the source property
        /// name.
        /// </summary>
        public string AtributoObjOrigem { get; set; }
        public String FieldName { get; set; }
        public String DisplayText { get; set; }
        public String DisplayFormat { get; set; }
        public String ToolTip { get; set; }
        public Type TypeObjOrigem { get; set; }
        public DataType DataType { get; set; }
        private TypeValueColumn typeValueColumn;
        public ColumnInfo.TypeValueColumn TypeValue {
            get { return typeValueColumn; }
            set { typeValueColumn = value; }
        }

        private string displayTextImp = String.Empty;
        public String DisplayTextImp
        {
            get
            {
                // If DisplayText is longer than FieldView.MAX_DESC_IMP, it is cut to its first 11
                // characters plus a period, so a 20-character caption over that limit yields 12
                // characters; a non-empty stored value wins over this derived one.
                String dispText = DisplayText.Length > FieldView.MAX_DESC_IMP ? (DisplayText.Substring(0, 11) + ".") : DisplayText;
                return !displayTextImp.Equals(String.Empty) ? displayTextImp : dispText;
            }
            set { displayTextImp = value; }
        }

        public ColumnInfo(String fieldName, String displayText, String toolTip, DataType dataType, String displayTextImp, String displayFormat, Type typeObjOrigem)
        {
            AtributoObjOrigem = String.Empty;
            FieldName = fieldName ?? String.Empty;
            DisplayText = displayText ?? String.Empty;
            DataType = dataType;
            DisplayFormat = String.Empty;
            // Only Decimal and Double get a format; a null argument falls back to the default,
            // while an empty string is kept as given.
            if (dataType == DataType.Decimal || dataType == DataType.Double)
                DisplayFormat = displayFormat ?? ColumnInfo.FORMAT_DEFAULT;
            TypeObjOrigem = typeObjOrigem;
            DisplayTextImp = displayTextImp;
            ToolTip = String.Empty;
            // A null tooltip stays empty, an empty one reuses DisplayText, and anything else is
            // kept.
            if (toolTip != null)
                ToolTip = toolTip.Equals(String.Empty) ? DisplayText : toolTip;
        }

        public ColumnInfo(String fieldName, String description, String toolTip, DataType dataType)
        {
            AtributoObjOrigem = String.Empty;
            FieldName = fieldName ?? String.Empty;
            DisplayText = description ?? String.Empty;
            DisplayFormat = dataType == DataType.Decimal || dataType == DataType.Double ? ColumnInfo.FORMAT_DEFAULT : String.Empty;
            TypeObjOrigem = null;
            DataType = dataType;
            // Storing the full DisplayText means the getter returns it untruncated whenever it is
            // non-empty.
            DisplayTextImp = DisplayText;
            ToolTip = String.Empty;
            if (toolTip != null)
                ToolTip = toolTip.Equals(String.Empty) ? DisplayText : toolTip;
        }

        public ColumnInfo(String fieldName, String description, String toolTip, DataType dataType, String descriptionImp)
        {
            AtributoObjOrigem = String.Empty;
            FieldName = fieldName ?? String.Empty;
            DisplayText = description ?? String.Empty;
            DisplayFormat = dataType == DataType.Decimal || dataType == DataType.Double ? ColumnInfo.FORMAT_DEFAULT : String.Empty;
            TypeObjOrigem = null;
            DataType = dataType;
            DisplayTextImp = descriptionImp;
            ToolTip = String.Empty;
            if (toolTip != null)
                ToolTip = toolTip.Equals(String.Empty) ? DisplayText : toolTip;
        }
    }
}
