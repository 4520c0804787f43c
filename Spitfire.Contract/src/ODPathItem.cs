/*
 * Immutable summary of one origin–destination path, with its public transport steps and total walk
 * and wait times. Wait time defaults to zero, and the step list itself can still be changed.
 */
using System.Collections.Generic;


namespace Spitfire.Contract
{
    public readonly struct ODPathItem
    {
        public double TotalWaitTime { get; }
        public double TotalWalkTime { get; }
        public List<PTRouteItem> PtRoute { get; }

        public ODPathItem(List<PTRouteItem> ptRouteItems, double totalWalkTime, double totalWaitTime = 0)
        {
            TotalWaitTime = totalWaitTime;
            TotalWalkTime = totalWalkTime;
            PtRoute = ptRouteItems;
        }
    }
}
