using System;
using System.Collections.Generic;
using Core.Contract.Sources;

namespace Core.Contract.Events
{
    /// <summary>
    /// Says which visuals changed and whether the change was visibility or style.
    /// </summary>
    public class ItemsChangedEventArgs : EventArgs
    {
        public enum ChangeTypes
        {
            Visibility,
            Style
        }

        public ItemsChangedEventArgs(ChangeTypes changeType, IEnumerable<IMapVisual> affectedVisuals)
        {
            ChangeType = changeType;
            AffectedVisuals = affectedVisuals;
        }

        public ChangeTypes ChangeType { get; }

        public IEnumerable<IMapVisual> AffectedVisuals { get; }
    }
}
