using System.ComponentModel;
using System.Reflection;

namespace Core.Common.Events
{
    public static class EventHelper
    {
        /// <summary>
        /// Detaches every handler from the object's events: those kept in the events' own fields
        /// and, for a Component, those kept in its event list. A null object has none.
        /// </summary>
        public static void RemoveAllEventHandlers(object target)
        {
            if (target == null)
                return;

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = target.GetType(); type != null; type = type.BaseType)
                foreach (var eventInfo in type.GetEvents(flags))
                    type.GetField(eventInfo.Name, flags)?.SetValue(target, null);

            if (target is Component)
                (typeof(Component).GetProperty("Events", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(target) as EventHandlerList)?.Dispose();
        }
    }
}
