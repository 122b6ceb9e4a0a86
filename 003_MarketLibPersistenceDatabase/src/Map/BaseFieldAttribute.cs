using System;
using System.Reflection;

namespace Market.Lib.Persistence.Database.Map
{
    /// <summary>
    /// Atributo necessário para identificação de campos em classes de objetos de persistência.
    /// Todo campo que será persistido deverá conter este atributo na declaração da propriedade.
    /// </summary>
    public class BaseFieldAttribute : Attribute, IBaseFieldAttribute
    {
        /// <summary>
        /// All three metadata properties start null; a null PropertyName means the property's own
        /// name is used.
        /// </summary>
        public BaseFieldAttribute()
        {
            this.PropertyName = null;
            this.PropertyType = null;
            this.PropertyInfo = null;
        }

        /// <summary>
        /// Nome do campo, caso NULL indica que o nome será igual ao indicado na propriedade
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Tipo da propiedade no objeto de persistência configurado
        /// </summary>
        public Type PropertyType { get; set; }

        ///<summary>
        ///Info. da propriedade na classe.
        ///</summary>
        public MemberInfo PropertyInfo { get; set; }

        /// <summary>
        /// Always throws an MException naming the runtime type, so values cannot be written through
        /// this class.
        /// </summary>
        public void SetValue(object value, object referenceObj)
        {
            throw new MException("Método setvalues não implementado para " + this.GetType().FullName);
        }
    }
}
