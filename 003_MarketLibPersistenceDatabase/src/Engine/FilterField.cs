/*
 * Predicate that decides whether a field attribute and value pair passes a filter.
 */
using System;
using Market.Lib.Persistence.Database.Map;

namespace Market.Lib.Persistence.Database.Engine
{
    public delegate bool FilterField<E>(E field, Object value) where E : Attribute, IBaseFieldAttribute;
}
