namespace Market.Lib.Persistence.Database.Map
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using Functions;
    
    /// <summary>
    /// Assinaturas de métodos de extensão que suportam operações com enums
    /// na biblioteca MarketLibrary
    /// </summary>
    public static class EnumHelper
    {
        
        /// <summary>
        /// Overide any enum type with EnumAttribute then you can intercept
        /// the DisplayText value and GetDisplayText will return it.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetDisplayText(this Enum value)
        {
            // The explicit check matters because the method is also callable as a static method
            // with a null argument, not only as an extension.
            if (value == null)
                throw new ArgumentNullException("value");

            string valueDescription = value.ToString();

            // Looks up the enum field named by ToString(). A combined flags value or an undefined
            // number has no such field: there is no attribute then, and the name is used.
            EnumAttribute attribute = (EnumAttribute)value.GetType().GetField(valueDescription)?.GetCustomAttribute(typeof(EnumAttribute), false);
            // The attribute only takes effect when DisplayText is set. Otherwise the member name,
            // as returned by ToString(), is used.
            if (attribute != null && attribute.DisplayText != null)
                return attribute.DisplayText;

            return valueDescription;
        }

        /// <summary>
        /// Overide any enum type with EnumAttribute then you can intercept
        /// the Value value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static object GetPersistValue(this Enum value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            
            // Uses the same field lookup as GetDisplayText: a value that is not declared as a
            // member has no attribute.
            EnumAttribute attribute = (EnumAttribute)value.GetType().GetField(value.ToString())?.GetCustomAttribute(typeof(EnumAttribute), false);
            // EnumAttribute.Value overrides what gets persisted. Without it, the result of
            // value.GetHashCode() is returned.
            if (attribute != null && attribute.Value != null)
                return attribute.Value;
            
            return value.GetHashCode();
        }

        /// <summary>
        /// Returns one entry per value from Enum.GetValues. The entry is null when a member carries
        /// no EnumAttribute.
        /// </summary>
        public static Dictionary<Enum, EnumAttribute> ToList(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            Dictionary<Enum, EnumAttribute> list = new Dictionary<Enum, EnumAttribute>();

            foreach (Enum value in System.Enum.GetValues(type))
            {
                EnumAttribute[] attributes = (EnumAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(EnumAttribute), false);
                // Dictionary.Add throws on a duplicate key, so enums that declare two names with
                // the same number fail here.
                list.Add(value, attributes.Length > 0 ? attributes[0] : null);
            }

            return list;
        }

        /// <summary>
        /// Builds one binding per value from Reflection.GetEnumValues, each with its persisted
        /// value and display text.
        /// </summary>
        public static List<EnumLookupBinding> ToLookupList(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            List<EnumLookupBinding> list = new List<EnumLookupBinding>();

            // Pega os valores com default da definição do enum
            System.Collections.Generic.List<Enum> defaults = Reflection.GetEnumValues(type);

            foreach (Enum value in defaults)
            {
                list.Add(new EnumLookupBinding(value));
            }

            return list;
        }

    }


    /// <summary>
    /// Binds one enum value to list controls. DISPLAY_MEMBER and VALUE_MEMBER name the properties
    /// used for display and selection.
    /// </summary>
    public class EnumLookupBinding 
    {
        public const string DISPLAY_MEMBER = "DisplayText";
        public const string VALUE_MEMBER = "ValueEnum";

        public const string VALUE_ENUM = "ValueEnum";
        public const string VALUE = "Value";

        Enum valueEnum;
        public Enum ValueEnum
        {
            get { return valueEnum; }
        }

        string displayText = string.Empty;
        public string DisplayText
        {
            get { return displayText; }
        }

        public object Value { get; set; }

        /// <summary>
        /// Leaves ValueEnum and Value null and DisplayText empty.
        /// </summary>
        public EnumLookupBinding()
        {
            // do nothing
        }

        public EnumLookupBinding(Enum valueEnum)
        {
            this.valueEnum = valueEnum;
            // Value and DisplayText are computed once here and do not follow later changes to the
            // enum's attributes.
            this.Value = valueEnum.GetPersistValue();
            displayText = valueEnum.GetDisplayText();
        }

        /// <summary>
        /// Sets all three parts directly, with no lookup of EnumAttribute.
        /// </summary>
        public EnumLookupBinding(Enum valueEnum, object value, string displayText)
        {
            this.valueEnum = valueEnum;
            this.Value = value;
            this.displayText = displayText;
        }

        public override string ToString()
        {
            return DisplayText;
        }
    }

}
