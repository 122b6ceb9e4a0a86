/*
 * Declares the column types that mapped properties can point to: each empty class exists only to
 * carry a Domain attribute with a DataType and a Size, and the persistence engine reads that
 * attribute when a field names the class as its domain. CustomSGDB uses such a class to build the
 * domain name in a field declaration, to decide how a value is formatted and quoted, and to create
 * the domain itself. Several classes share the same definition, such as DmCodigo and DmInt, so
 * they differ only by name. DmBoolean also carries two marked static methods that convert between
 * the stored character and a bool.
 */
using System;

namespace Market.Lib.Persistence.Database.Map
{
    [Domain(DataType= DataType.Integer, Size=9)]
    public class DmCodigo { }

    [Domain(DataType= DataType.Integer, Size=9)]
    public class DmInt { }

    [Domain(DataType= DataType.SmallInt, Size=9)]
    public class DmSmallInt { }

    [Domain(DataType= DataType.BigInt, Size=16)]
    public class DmBigInt { }

    [Domain(DataType= DataType.Decimal, Size=50)]
    public class DmValor { }

    [Domain(DataType= DataType.Decimal, Size=50)]
    public class DmFloat { }

    [Domain(DataType= DataType.Decimal, Size=50)]
    public class DmPercentual { }
    /// <summary>
    /// This attribute belongs to DmQtd below; the blank line does not detach it.
    /// </summary>
    [Domain(DataType= DataType.Decimal, Size=50)]

    public class DmQtd { }
    [Domain(DataType= DataType.Decimal, Size=50)]
    public class DmFator { }

    [Domain(DataType= DataType.Decimal, Size=60)]
    public class DmPercentualLongo { }

    [Domain(DataType = DataType.Boolean)]
    public class DmBooleano { }

    /// <summary>
    /// Stored as a single character rather than the native Boolean of DmBooleano, so its two
    /// DomainInterceptValue methods translate in each direction.
    /// </summary>
    [Domain(DataType = DataType.Char, Size = 1)]
    public class DmBoolean
    {
        [DomainInterceptValue(Map.DomainInterceptValueType.GetObjectValue)]
        public static object GetObjectValue(object value)
        {
            // Only the exact text "S" reads as true; "N", lowercase "s" or any other text reads as
            // false.
            return (value.ToString().Equals("S") ? true : false);
        }

        [DomainInterceptValue(Map.DomainInterceptValueType.GetPersistValue)]
        public static object GetPersistValue(object mappedValue)
        {
            // Convert.ToBoolean accepts bools and texts such as "True"; false is stored as "N" and
            // any true value as "S".
            return (Convert.ToBoolean(mappedValue) == false ? "N" : "S");
        }
    }

    [Domain(DataType = DataType.Varchar, Size = 50)]
    public class DmNome { }

    [Domain(DataType= DataType.Varchar, Size=2)]
    public class DmVarchar2 { }

    [Domain(DataType= DataType.Varchar, Size=44)]
    public class DmVarchar44 { }

    [Domain(DataType= DataType.Varchar, Size=3)]
    public class DmVarchar3 { }

    [Domain(DataType= DataType.Varchar, Size=4)]
    public class DmVarchar4 { }

    [Domain(DataType= DataType.Varchar, Size=10)]
    public class DmVarchar10 { }

    [Domain(DataType= DataType.Varchar, Size=18)]
    public class DmVarchar18 { }

    [Domain(DataType= DataType.Varchar, Size=15)]
    public class DmVarchar15 { }

    [Domain(DataType= DataType.Varchar, Size=20)]
    public class DmVarchar20 { }

    [Domain(DataType= DataType.Varchar, Size=25)]
    public class DmVarchar25 { }

    [Domain(DataType= DataType.Varchar, Size=30)]
    public class DmVarchar30 { }

    [Domain(DataType= DataType.Varchar, Size=40)]
    public class DmVarchar40 { }

    [Domain(DataType= DataType.Varchar, Size=50)]
    public class DmVarchar50 { }

    [Domain(DataType= DataType.Varchar, Size=60)]
    public class DmVarchar60 { }

    [Domain(DataType= DataType.Varchar, Size=100)]
    public class DmVarchar100 { }

    [Domain(DataType= DataType.Varchar, Size=200)]
    public class DmVarchar200 { }

    [Domain(DataType= DataType.Varchar, Size=500)]
    public class DmVarchar500 { }

    [Domain(DataType= DataType.Varchar, Size=1000)]
    public class DmVarchar1000 { }

    [Domain(DataType= DataType.Varchar, Size=10000)]
    public class DmVarchar10000 { }

    [Domain(DataType= DataType.Char, Size=1)]
    public class DmChar { }

    [Domain(DataType= DataType.Char, Size=2)]
    public class DmChar2 { }

    [Domain(DataType= DataType.Char, Size=3)]
    public class DmChar3 { }

    [Domain(DataType= DataType.Date, Size=10)]
    public class DmData { }

    [Domain(DataType= DataType.Time, Size=10)]
    public class DmHora { }

    [Domain(DataType= DataType.DateTime, Size=20)]
    public class DmDataHora { }
}
