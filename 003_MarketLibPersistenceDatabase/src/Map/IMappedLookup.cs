/*
 * Mapped object that can be cleared and is notified before and after its lookup value changes.
 */
using System;

namespace Market.Lib.Persistence.Database.Map
{
    public interface IMappedLookup : IMappedObject
    {
        void Limpar();
        void NotifyLookupChanged(Object lookupOld, String dsLookupOld, bool lookupInicial = false);
        void NotifyBeforeLookupChanged(Object lookupNew, bool lookupInicial = false);
    }
}
