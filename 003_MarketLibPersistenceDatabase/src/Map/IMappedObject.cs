/*
 * Mapped object with a modified flag and change notification; CallerMemberName supplies the
 * caller's member name when none is given.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Market.Lib.Persistence.Database.Map
{
    public interface IMappedObject : INotifyPropertyChanged
    {
        bool Modified { get; set; }
        void NotifyPropertyChanged([CallerMemberName] String propertyName = "");
    }
}
