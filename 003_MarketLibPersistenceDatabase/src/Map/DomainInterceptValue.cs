/*
 * Marks a static domain method as a value converter; Type says whether it reads stored values or
 * produces values to persist.
 */
using System;

namespace Market.Lib.Persistence.Database.Map
{
    [AttributeUsage(AttributeTargets.Method)]
    public class DomainInterceptValue : Attribute
    {
        public DomainInterceptValueType Type { get; set; }

        public DomainInterceptValue()
        {
        }

        public DomainInterceptValue(DomainInterceptValueType type)
        {
            this.Type = type;
        }
    }
}
