/*
 * Indexes stops by StopId and keeps a list of the IDs beside it; if two stops share an ID, the
 * last one wins. AddStop updates both the dictionary and StopIDs, while the indexer setter changes
 * only the dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract.CIF.Lite;

namespace Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2
{
    internal class StopsHandler
    {
        internal Dictionary<int, Stop> _stops;
        internal List<int> StopIDs;

        internal StopsHandler(List<Stop> stopsList)
        {
            _stops = SortByID(stopsList);
            StopIDs = _stops.Keys.ToList();
        }

        private Dictionary<int, Stop> SortByID(List<Stop> stopsList)
        {
            var indexedStops = new Dictionary<int, Stop>();

            foreach (var stop in stopsList)
            {
                indexedStops[stop.StopId] = stop;
            }

            return indexedStops;
        }

        internal int Count()
        {
            // Counts dictionary keys, that is distinct IDs, not entries in StopIDs.
            return _stops.Keys.Count;
        }

        internal void AddStop(int ID, Stop stop)
        {
            _stops[ID] = stop;
            StopIDs.Add(ID);
        }

        internal Stop this[ int index]
        {
            get => _stops[index];
            set => _stops[index] = value;
        }

    }
}
