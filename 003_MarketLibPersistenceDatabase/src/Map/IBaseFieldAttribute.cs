/*
 * Common shape for field attributes: the mapped member's name, type and reflection info, plus
 * writing a value onto a reference object.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Market.Lib.Persistence.Database.Map;

namespace Market.Lib.Persistence.Database.Map
{
    public interface IBaseFieldAttribute : _Attribute
    {
        String PropertyName { get; set; }
        Type PropertyType { get; set; }
        MemberInfo PropertyInfo { get; set; }
        void SetValue(Object value, Object referenceObj);
    }
}
