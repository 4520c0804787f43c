/*
 * Finds references in a TransXChange model that point to no existing object, removes the objects
 * depending on them, and reports both. CheckReferences only reads the model and collects dangling
 * ids; RemoveMissedReferences then cascades removals from routes to journey patterns to vehicle
 * journeys, counting each on the same report. Lists and their lookup dictionaries are removed from
 * together so later lookups agree.
 */
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Contract.Extensions;
using Privora.IO.Contract.Model.TXC;
using Privora.IO.Contract.Model.TXC.Interfaces;
using Privora.IO.Contract.Model.TXC.Outputs;
using PointMap;

namespace Privora.IO.Core.Helper.TXC
{
    public class TxcReferencesChecker : ITxcReferencesChecker
    {
        /// <summary>
        /// Checking must run before removal, since removal is driven by the collected ids; the
        /// returned report holds those ids plus the removal counts.
        /// </summary>
        public TxcMissedReferences CheckAndRemovedMissedReferences(TransXChange transXChange)
        {
            TxcMissedReferences missedReferences = CheckReferences(transXChange);
            RemoveMissedReferences(transXChange, missedReferences);
            return missedReferences;
        }

        /// <summary>
        /// Only the dictionaries are consulted, so they must match the lists. Empty route section,
        /// service, line, journey pattern and route refs are skipped; journey pattern section refs
        /// are checked as they are.
        /// </summary>
        private TxcMissedReferences CheckReferences(TransXChange transXChange)
        {
            TxcMissedReferences output = new TxcMissedReferences();

            foreach (Route route in transXChange.Routes.OrEmptyIfNull())
            {
                route.RouteSectionRefs.ForEach(routeSecRef =>
                {
                    if (!string.IsNullOrEmpty(routeSecRef.Value) &&
                        !transXChange.RouteSectionDictionary.ContainsKey(routeSecRef.Value))
                    {
                        output.RouteSection.Add(routeSecRef.Value);
                    }
                });
            }

            foreach (VehicleJourney vj in transXChange.VehicleJourneys.Where(v => !string.IsNullOrEmpty(v.ServiceRef)))
            {
                if (!transXChange.ServicesDictionary.ContainsKey(vj.ServiceRef))
                {
                    output.Services.Add(vj.ServiceRef);
                }
                else
                {
                    Service service = transXChange.ServicesDictionary[vj.ServiceRef];

                    // Line and journey pattern refs are checked only when the service exists, and
                    // journey patterns only against the first standard service.
                    if (!string.IsNullOrEmpty(vj.LineRef) && !service.LinesDictionary.ContainsKey(vj.LineRef))
                    {
                        output.Lines.Add(vj.LineRef);
                    }

                    if (!string.IsNullOrEmpty(vj.JourneyPatternRef) && !service.StandardServices[0].JourneyPatternsDic.ContainsKey(vj.JourneyPatternRef))
                    {
                        output.JourneyPatterns.Add(vj.JourneyPatternRef);
                    }
                }
            }

            // Every service must have at least one standard service, since index 0 is read.
            foreach (var journeyPatterns in transXChange.Services.Select(s => s.StandardServices[0].JourneyPatterns).Where(j => j != null))
            {
                foreach (var journeyPattern in journeyPatterns)
                {
                    journeyPattern.JourneyPatternSectionRefs.ForEach(jpsR =>
                    {
                        if (!transXChange.JourneyPatternSectionsDictionary.ContainsKey(jpsR.Value))
                        {
                            output.JourneyPatternSection.Add(jpsR.Value);
                        }
                    });

                    if (!string.IsNullOrEmpty(journeyPattern.RouteRef) && !transXChange.RoutesDictionary.ContainsKey(journeyPattern.RouteRef))
                    {
                        output.Routes.Add(journeyPattern.RouteRef);
                    }
                }
            }

            return output;
        }

        private void RemoveMissedReferences(TransXChange transXChange, TxcMissedReferences missedReferences)
        {
            // Ids removed by the cascade are recorded on the Clone() result rather than on
            // missedReferences, while the counters go on missedReferences.
            TxcMissedReferences tmpMissedReferences = missedReferences.Clone();

            //remove routes
            foreach (Route route in transXChange.Routes.OrEmptyIfNull().ToList())
            {
                // The ToList snapshot lets routes be removed from the live list inside the loop. A
                // route with any missing section ref is dropped, and its id feeds the journey
                // pattern step.
                if (route.RouteSectionRefs.Select(r => r.Value).Any(rS => tmpMissedReferences.RouteSection.Contains(rS)))
                {
                    transXChange.Routes.Remove(route);
                    transXChange.RoutesDictionary.Remove(route.Id);
                    tmpMissedReferences.Routes.Add(route.Id);

                    missedReferences.NumberOfRemovedRoutes++;
                }
            }

            //remove journeyPatterns
            foreach (StandardService standardService in transXChange.Services.Select(s => s.StandardServices[0]).Where(s => s.JourneyPatterns != null))
            {
                // A pattern goes when its route was removed above or any section ref is missing,
                // so the route step must run first. Example: route R1 citing missing section S9 is
                // removed, pattern JP1 with RouteRef R1 follows, and a journey using JP1 is
                // removed next, each count rising by one.
                foreach (JourneyPattern journeyPattern in standardService.JourneyPatterns.ToList())
                {
                    if (tmpMissedReferences.Routes.Contains(journeyPattern.RouteRef))
                    {
                        standardService.JourneyPatterns.Remove(journeyPattern);
                        standardService.JourneyPatternsDic.Remove(journeyPattern.Id);
                        tmpMissedReferences.JourneyPatterns.Add(journeyPattern.Id);

                        missedReferences.NumberOfRemovedJourneyPatterns++;
                    }
                    else if (journeyPattern.JourneyPatternSectionRefs != null)
                    {
                        if (journeyPattern.JourneyPatternSectionRefs.Select(j => j.Value).Any(jR => tmpMissedReferences.JourneyPatternSection.Contains(jR)))
                        {
                            standardService.JourneyPatterns.Remove(journeyPattern);
                            standardService.JourneyPatternsDic.Remove(journeyPattern.Id);
                            tmpMissedReferences.JourneyPatterns.Add(journeyPattern.Id);

                            missedReferences.NumberOfRemovedJourneyPatterns++;
                        }
                    }
                }
            }

            //remove vehicle journeys
            foreach (var vehicleJourney in transXChange.VehicleJourneys.ToList())
            {
                // Services and lines found missing, and patterns missing or removed above, each
                // lead to removal of the journey.
                if (tmpMissedReferences.Services.Contains(vehicleJourney.ServiceRef) ||
                    tmpMissedReferences.Lines.Contains(vehicleJourney.LineRef) ||
                    tmpMissedReferences.JourneyPatterns.Contains(vehicleJourney.JourneyPatternRef))
                {
                    transXChange.VehicleJourneys.Remove(vehicleJourney);
                    missedReferences.NumberOfRemovedVehicleJourneys++;
                }
            }
        }
    }
}
