/*
 * Keeps, for each route, the lowest index among the marked stops added for it, so a route can be
 * scanned from its earliest marked stop. Add(7, 5) then Add(7, 3) stores 3; a later Add(7, 4)
 * leaves 3.
 */
using System.Collections.Generic;

namespace Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2
{
    internal class RaptorQueue
    {
        /// <summary>
        ///     key: RouteID,
        ///     value: index of First Marked Stop
        /// </summary>
        internal Dictionary<int, int> Items;

        internal RaptorQueue() => Items = new Dictionary<int, int>();

        public void Clear() => Items.Clear();

        internal void Add(int routeID, int index)
        {
            if (Items.ContainsKey(routeID))
            {
                if (Items[routeID] > index)
                {
                    Items[routeID] = index;
                }
            }
            else
            {
                Items[routeID] = index;
            }
        }

        internal void Remove(int routeID) => Items.Remove(routeID);
    }
}
