/*
 * Builds journey pattern timing links from the stops of the given master journeys and gives one
 * shared link to matching stops in later journeys. It then hands the journeys and links to
 * JourneyPatternMatcher, which forms journey pattern sections. The constructor runs the link pass
 * at once and writes each link's Id into the stop's JourneyPatternSectionLinksRef; the section
 * pass depends on those refs and writes section refs back onto the same stop objects. Route links,
 * when supplied, are used only to fill RouteLinkRef.
 */
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Contract.Model;
using Privora.IO.Contract.Model.TXC_PTI;

namespace Privora.IO.Core.Helper.CIFToTXC
{
    internal class JourneyPatternConverter
    {
        private readonly List<RouteLinkPTI> _routeLinksPTI;
        private readonly QsVehicleJourney[] _masterJourneys;
        private readonly Dictionary<string, JourneyPatternTimingLink> _journeyPatternTimingLinks;
        private List<JourneyPatternSection> _journeyPatternSections;

        public JourneyPatternConverter(QsVehicleJourney[] masterJourneys, CiftoTXCConvertProgress progress, List<RouteLinkPTI> routeLinksPTI = null)
        {
            _masterJourneys = masterJourneys;
            _routeLinksPTI = routeLinksPTI;
            _journeyPatternTimingLinks = new Dictionary<string, JourneyPatternTimingLink>();
            // Runs the link pass here, so every non-QOLine stop has a
            // JourneyPatternSectionLinksRef before FillJourneyPatternSections is called.
            FindJourneyPatternTimingLinks( progress);
        }

        public List<JourneyPatternSection> FillJourneyPatternSections(CiftoTXCConvertProgress progress)
        {
            _journeyPatternSections = new List<JourneyPatternSection>();
            FindJourneyPatternSections( progress);
            return _journeyPatternSections;
        }

        private JourneyPatternTimingLink AddJourneyPatternTimingLink(int index, BaseQSStop stop)
        {
            // POS uses the dictionary's total size, not a per-journey count: the third link made
            // overall, while scanning the second journey, gets SEC2-POS3. The count grows with
            // every add, so Ids never repeat. RunTime is always written, so zero becomes PT0M.
            var journeyPatternSection = new JourneyPatternTimingLink
            {
                Id = $"SEC{index}-POS{_journeyPatternTimingLinks.Count + 1}",
                Froms = new List<From>
                {
                    new()
                    {
                        StopPointRef = stop?.PrivStopLocation,
                        TimingStatus = stop.PrivStopTimingPointIndicator.ToTXCTimingPointIndicator().ToString(),
                        Activity = stop.PrivStopActivityFlag.ToTXCActivity().ToString()
                    }
                },
                Tos = new List<To>
                {
                    new()
                    {
                        // A QILine supplies its own ActivityFlag; otherwise a QOLine gets the
                        // converted P activity and other stops get S. WaitTime stays null for zero
                        // and is written in minutes otherwise, e.g. 3 becomes PT3M.
                        StopPointRef = stop?.Location,
                        TimingStatus = stop.TimingPointIndicator.ToTXCTimingPointIndicator().ToString(),
                        Activity = (stop as QILine)?.ActivityFlag.ToTXCActivity().ToString() ??
                                   (stop as QOLine is not null
                                       ? CIFActivity.P.ToTXCActivity().ToString()
                                       : CIFActivity.S.ToTXCActivity().ToString()),
                        WaitTime = stop.WaitTime == 0 ? null : $"PT{stop.WaitTime}M"
                    }
                },
                RunTime = $"PT{stop.RunTime}M"
            };

            // When no route link matches, RouteLinkRef keeps its default.
            UpdateRouteLinkReference(stop, journeyPatternSection);

            _journeyPatternTimingLinks.Add(journeyPatternSection.Id, journeyPatternSection);
            return journeyPatternSection;
        }

        private void FindJourneyPatternSections(CiftoTXCConvertProgress progress)
        {
            var journeyPatternMatcher = new JourneyPatternMatcher(_masterJourneys.ToList(), _journeyPatternTimingLinks);
            _journeyPatternSections = journeyPatternMatcher.Find( progress);
        }

        private void FindJourneyPatternTimingLinks(CiftoTXCConvertProgress progress)
        {
            var index = 0;
            progress.Stage = CiftoTXCConvertStage.JourneyPatternTimingLinks;
            foreach (var masterJourney in _masterJourneys)
            {
                // index is 1-based, so Skip(index) below starts at the journey after the current
                // one.
                index++;

                foreach (var stop in masterJourney.Stops.Where(s =>
                             string.IsNullOrEmpty(s.JourneyPatternSectionLinksRef) && s is not QOLine))
                {
                    // The filter is lazy, so a stop given a ref during an earlier journey's inner
                    // pass is skipped here and reuses that link. Only later journeys are searched,
                    // so matching stops within one journey each get their own link.
                    stop.JourneyPatternSectionLinksRef = AddJourneyPatternTimingLink(index, stop)?.Id;
                    foreach (var journey in _masterJourneys.Skip(index))
                    foreach (var st in journey.Stops.Where(s =>
                                 string.IsNullOrEmpty(s.JourneyPatternSectionLinksRef) && s.Location == stop?.Location && s is not QOLine))
                        if (st.HasSamePatternTimingLink(stop))
                            st.JourneyPatternSectionLinksRef = stop?.JourneyPatternSectionLinksRef;
                }
            }
        }

        private string GetMatchingRouteLink(BaseQSStop stop)
        {
            if (_routeLinksPTI is null)
                return string.Empty;

            // Returns the Id of the first route link whose first From and first To refs equal the
            // stop's PrivStopLocation and Location; null lists or items simply fail the match.
            foreach (var rl in _routeLinksPTI?.Where(rl => rl.Froms?.FirstOrDefault()?.StopPointRef == stop?.PrivStopLocation && rl?.Tos?.FirstOrDefault()?.StopPointRef == stop?.Location))
                return rl.Id;

            return string.Empty;
        }

        private void UpdateRouteLinkReference(BaseQSStop stop, JourneyPatternTimingLink journeyPatternTimingLink)
        {
            var routeLinkRef = GetMatchingRouteLink(stop);
            if (!string.IsNullOrEmpty(routeLinkRef))
                journeyPatternTimingLink.RouteLinkRef = routeLinkRef;
        }
    }
}
