/*
 * Groups trips into shared journey pattern sections. For each trip header, it looks up the timing
 * link of each trip time and clones those links, in order, into a candidate section. It then
 * reuses the first stored section whose links match position by position; if none matches, it
 * keeps the candidate. Find fills tripTimesToJPS and returns the list of distinct sections. Stored
 * sections and mappings persist on the instance, so a second call to Find matches against the
 * sections it already stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Contract.CIF.Lite;
using PointMap;

namespace Privora.IO.Core.Helper.PTNetworkToTXC
{
    public class JourneyPatternMatcher
    {
        private Dictionary<int, string> tripTimesToJPTL;
        private Dictionary<string, JourneyPatternTimingLink> journeyPatternTimingLinks;
        private List<JourneyPatternSection> journeyPatternSections;

        /// <summary>
        /// Maps each trip time id to the id of the section chosen for its trip. It is filled only
        /// by Find.
        /// </summary>
        public Dictionary<int, string> tripTimesToJPS;

        private Dictionary<int, List<TripTime>> tripHeaderIdToTripTimes;

        public JourneyPatternMatcher(
            Dictionary<int, string> tripTimesToJPTL, 
            Dictionary<string, JourneyPatternTimingLink> journeyPatternTimingLinks,
            Dictionary<int, List<TripTime>> tripHeaderIdToTripTimes)
        {
            this.tripTimesToJPTL = tripTimesToJPTL;
            this.journeyPatternTimingLinks = journeyPatternTimingLinks;
            this.tripHeaderIdToTripTimes = tripHeaderIdToTripTimes;

            this.tripTimesToJPS = new Dictionary<int, string>();
            this.journeyPatternSections = new List<JourneyPatternSection>();
        }

        public List<JourneyPatternSection> Find() 
        {
            foreach(var kvp in tripHeaderIdToTripTimes) 
            {
                var jpSection = AddJourneyPatternSection(kvp.Value);
                foreach (var tripTime in kvp.Value) 
                {
                    // If a trip time id appears under more than one trip header, the first section
                    // assigned to it is kept.
                    if (!this.tripTimesToJPS.ContainsKey(tripTime.TripTimeId)) { 
                        this.tripTimesToJPS.Add(tripTime.TripTimeId, jpSection.Id);
                    }
                }
            }

            return journeyPatternSections;
        }

        private JourneyPatternSection AddJourneyPatternSection(IEnumerable<TripTime> tripTimes) 
        {
            // Links are equal only if the lists have the same length and each pair at the same
            // index shares its first From stop, first To stop, first From wait time and run time.
            Func<List<JourneyPatternTimingLink>, List<JourneyPatternTimingLink>, bool> AreJourneyPatternTimingLinksEqual = delegate(List<JourneyPatternTimingLink> link1, List<JourneyPatternTimingLink> link2) {
                if (link1.Count != link2.Count) {
                    return false;
                }
                for(var i = 0; i < link1.Count; i++) {
                    if (link1[i].Froms[0].StopPointRef != link2[i].Froms[0].StopPointRef) {
                        return false;
                    }
                    if (link1[i].Tos[0].StopPointRef != link2[i].Tos[0].StopPointRef) {
                        return false;
                    }
                    if (link1[i].Froms[0].WaitTime != link2[i].Froms[0].WaitTime) {
                        return false;
                    }
                    if (link1[i].RunTime != link2[i].RunTime) {
                        return false;
                    }
                }
                return true;
            };

            // The number comes from the count of stored sections, e.g. with two stored the
            // candidate is "JPSection-3". A discarded candidate does not use up its number.
            var newJps = new JourneyPatternSection()
            {
                Id = $"JPSection-{this.journeyPatternSections.Count()+1}",
                JourneyPatternTimingLinks = new List<JourneyPatternTimingLink>()
            };
            foreach(var tripTime in tripTimes) {
                var jptlString = this.tripTimesToJPTL[tripTime.TripTimeId];
                var jptl = this.journeyPatternTimingLinks.Where(j => j.Key == jptlString).FirstOrDefault().Value;
                newJps.JourneyPatternTimingLinks.Add(jptl.Clone());
            }

            // Sections are scanned in insertion order, so the earliest matching section wins.
            JourneyPatternSection matchingJps = null;
            foreach(var jps in this.journeyPatternSections) {
                if ( AreJourneyPatternTimingLinksEqual(jps.JourneyPatternTimingLinks, newJps.JourneyPatternTimingLinks)) {
                    matchingJps = jps;
                    break;
                }
            }

            if (matchingJps == null) {
                this.journeyPatternSections.Add(newJps);
                return newJps;
            } else {
                return matchingJps;
            }

        }
    }
        
}
