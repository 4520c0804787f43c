/*
 * Groups the stops of all journeys into journey pattern sections. It first finds runs of timing
 * link refs that occur more than once, longest first, and then wraps each leftover run in its own
 * section. Each length gets a freshly built SearchAssisstant index of candidate runs. Assigning a
 * section writes JourneyPatternSectionRef onto the stops, which keeps them out of every later
 * pass. Sections are numbered JPSection-1, JPSection-2 and so on in creation order.
 */
using System.Collections.Generic;
using System.Linq;
using PointMap;
using PointMap.Memory;
using Privora.IO.Contract;
using Privora.IO.Library;

namespace Privora.IO.Core.Helper.CIFToTXC
{
    public class JourneyPatternMatcher
    {
        private readonly List<JourneyPatternSection> _journeyPatternSections;
        private readonly Dictionary<string, JourneyPatternTimingLink> _journeyPatternTimingLinks;
        private readonly List<QsVehicleJourney> _journeys;
        private int _maxNumberOfStops;
        private SearchAssisstant _tree;

        public JourneyPatternMatcher(List<QsVehicleJourney> journeys, Dictionary<string, JourneyPatternTimingLink> journeyPatternTimingLinks)
        {
            _journeys = journeys;
            _tree = new SearchAssisstant();
            _journeyPatternSections = new List<JourneyPatternSection>();
            _journeyPatternTimingLinks = journeyPatternTimingLinks;
        }

        /// <summary>
        /// Walks back from each end position j in every journey. A stop with a section ref restarts
        /// the run, and a stop with a null link ref is passed over. A full run is stored under the
        /// index of its first stop, then a new run starts further back. With refs A,B,C and length
        /// 2, j=2 stores [B,C] at 1 and j=1 stores [A,B] at 0; with length 1, the same start is
        /// stored from several j.
        /// </summary>
        private void PopulateTree(int length)
        {
            _tree = new SearchAssisstant();
            for (var i = 0; i < _journeys.Count; i++)
                for (var j = _journeys[i].Stops.Count - 1; j >= length - 1; j--)
                {
                    var query = new List<string>();
                    for (var k = j; k >= 0; k--)
                        if (string.IsNullOrEmpty(_journeys[i].Stops[k].JourneyPatternSectionRef))
                        {
                            if (_journeys[i].Stops[k].JourneyPatternSectionLinksRef != null)
                            {
                                query.Insert(0, _journeys[i].Stops[k].JourneyPatternSectionLinksRef);
                                if (query.Count == length)
                                {
                                    _tree.AddInto(query, new SearchAssisstantNode
                                    {
                                        JourneyIndex = i,
                                        StopIndex = k
                                    });
                                    query = new List<string>();
                                }
                            }
                        }
                        else
                        {
                            query = new List<string>();
                        }
                }
        }

        public List<JourneyPatternSection> Find(CiftoTXCConvertProgress progress)
        {
            // Max throws InvalidOperationException on an empty journey list.
            _maxNumberOfStops = _journeys.Max(j => j.Stops.Count);
            FillRepeatedPatterns(progress);
            FillAlonePatterns();
            return _journeyPatternSections;
        }

        private void FillRepeatedPatterns(CiftoTXCConvertProgress progress)
        {
            progress.Stage = CiftoTXCConvertStage.JourneyPatterns;

            // Longer runs go first, so stops already taken by a long shared run are excluded from
            // shorter ones; progress reports the current length.
            for (var length = _maxNumberOfStops; length > 0; length--)
            {
                progress.RemainEntityNum = length;
                PopulateTree(length);
                var tailNodes = _tree.GetTailNodes(length);
                while (tailNodes.Count > 0)
                {
                    // Finds every indexed run with the same refs as the first tail node's run;
                    // only a run found in two or more places becomes a section.
                    var nodes = _tree.GetNodes(StopLists(tailNodes.First().JourneyIndex, tailNodes.First().StopIndex, length)).Distinct().ToList();
                    if (nodes.Count > 1)
                        foreach (var node in nodes)
                            SetPatternSectionRef(node.JourneyIndex, node.StopIndex, length);
                    tailNodes.RemoveAt(0);
                    foreach (var node in nodes) tailNodes.Remove(node);
                }

                Memory.ReEvaluateWorkingSet();
            }
        }

        private List<string> StopLists(int journeyIndex, int stopIndex, int patternLength)
        {
            var stops = new List<string>();
            for (var i = 0; i < patternLength; i++) stops.Add(_journeys[journeyIndex].Stops[stopIndex + i].JourneyPatternSectionLinksRef);

            return stops;
        }

        private void SetPatternSectionRef(int journeyIndex, int stopIndex, int patternLength)
        {
            var stops = _journeys[journeyIndex].Stops.Skip(stopIndex).Take(patternLength).ToList();
            // Leaves an occurrence alone if it overlaps stops already sectioned, e.g. a run that
            // repeats into itself.
            if (stops.Any(s => !string.IsNullOrEmpty(s.JourneyPatternSectionRef))) return;

            var journeyPatternSection = AddJourneyPatternSection(stops.ToList());
            for (var i = 0; i < patternLength; i++)
                if (string.IsNullOrEmpty(_journeys[journeyIndex].Stops[stopIndex + i].JourneyPatternSectionRef))
                    _journeys[journeyIndex].Stops[stopIndex + i].JourneyPatternSectionRef = journeyPatternSection.Id;

            _tree.DeleteFrom(new SearchAssisstantNode
            {
                JourneyIndex = journeyIndex,
                StopIndex = stopIndex
            });
        }

        private void FillAlonePatterns()
        {
            for (var i = 0; i < _journeys.Count; i++)
                for (var j = 0; j < _journeys[i].Stops.Count; j++)
                    if (string.IsNullOrEmpty(_journeys[i].Stops[j].JourneyPatternSectionRef))
                    {
                        var stops = new List<BaseQSStop>();
                        var sectionId = $"JPSection-{_journeyPatternSections.Count + 1}";
                        do
                        {
                            stops.Add(_journeys[i].Stops[j]);
                            _journeys[i].Stops[j].JourneyPatternSectionRef = sectionId;
                            // When the loop ends, j is past the end or at a stop that already has
                            // a section, so the outer j++ skips only an already sectioned stop.
                            j++;
                        } while (j < _journeys[i].Stops.Count && string.IsNullOrEmpty(_journeys[i].Stops[j].JourneyPatternSectionRef));

                        AddJourneyPatternSection(stops);
                    }
        }

        private JourneyPatternSection AddJourneyPatternSection(IEnumerable<BaseQSStop> stops)
        {
            var journeyPatternSection = new JourneyPatternSection
            {
                Id = $"JPSection-{_journeyPatternSections.Count + 1}",
                JourneyPatternTimingLinks = new List<JourneyPatternTimingLink>()
            };

            // Stops without a link ref still belong to the section but add no link. Each section
            // gets its own clones; a ref missing from the dictionary leaves Value null, and Clone
            // then throws.
            foreach (var stop in stops)
                if (stop.JourneyPatternSectionLinksRef != null)
                    journeyPatternSection.JourneyPatternTimingLinks.Add(_journeyPatternTimingLinks.FirstOrDefault(j => j.Key == stop.JourneyPatternSectionLinksRef).Value.Clone());

            _journeyPatternSections.Add(journeyPatternSection);
            return journeyPatternSection;
        }
    }
}
