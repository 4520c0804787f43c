/*
 * Builds a TransXChange object from a parsed CIF public transport network. Convert fills the
 * header fields and then each section in a fixed order: serviced organisations, stop points,
 * operators, journey pattern sections, services and vehicle journeys. Master journeys are computed
 * once, cached, and shared by the journey pattern, service and vehicle journey converters. After
 * services are built, the journey pattern sections are tidied in place: empty sections are
 * dropped, equal sections are merged and renumbered, link ids are prefixed with their section id,
 * and sequence numbers run along each journey pattern. Progress stages are reported through a
 * wrapper around the optional BackgroundWorker.
 */
using Privora.IO.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Privora.IO.Contract.Extensions;
using Privora.IO.Core.Helper.CIFToTXCPTI;

namespace Privora.IO.Core.Helper.CIFToTXC
{
    /// <summary>
    ///     Controller class for the CIF to TXC converstion
    /// </summary>
    public class Converter
    {
        #region Fields

        private readonly CiftoTXCConvertProgress _progress;
        private readonly PTNetwork _ptNetwork;
        /// <summary>
        /// Single output instance that Convert fills and returns; the post-processing steps below
        /// read and change it in place.
        /// </summary>
        private readonly TransXChange _txc = new TransXChange();
        private readonly Dictionary<string, NaPTANStop> _stops;
        private readonly Dictionary<string, string> _modeMapper;

        /// <summary>
        /// Cache behind MasterJourneys, null until first read; that property keeps journeys whose
        /// Id equals their MasterJourneyId parsed with int.Parse, so a non-numeric MasterJourneyId
        /// throws on first access.
        /// </summary>
        private QsVehicleJourney[] _masterJourney;

        #endregion

        #region Constructor

        /// <summary>
        ///     Inits the CIF to TXC conversion and checks the input is validate for the converter
        /// </summary>
        /// <param name="ptNetwork">Public Transport Network Model</param>
        /// <param name="stops">NaPTAN stops to be merged with TXC network</param>
        /// <param name="modeMapper">Maps source modes to TXC service modes</param>
        /// <param name="worker">Background Worker</param>
        public Converter
            (PTNetwork ptNetwork,
            Dictionary<string, NaPTANStop> stops = null,
            Dictionary<string, string> modeMapper = null,
            BackgroundWorker worker = null)
        {
            _ptNetwork = ptNetwork;
            _stops = stops;
            _progress = new CiftoTXCConvertProgress(worker);
            _modeMapper = modeMapper;
            // Only the mapped target modes (dictionary values) are checked, lower-cased, against
            // ServiceConverter.AllowedServiceModes; keys are not checked, a null mapper skips the
            // check, and the first invalid value throws ArgumentException listing the allowed
            // modes.
            _modeMapper?
                .Select(m => m.Value)
                .ToList()
                .ForEach(m =>
                {
                    if (!ServiceConverter.AllowedServiceModes().Contains(m.ToLower()))
                    {
                        throw new ArgumentException(
                        $"Mode Mapper contains invalid modes. {Environment.NewLine}" +
                        $"This is the list of valid modes: {Environment.NewLine}" +
                        $"{string.Join(",", ServiceConverter.AllowedServiceModes())}");
                    }
                });
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Master Journeys
        /// </summary>
        public QsVehicleJourney[] MasterJourneys
            =>
            _masterJourney ??
            (_masterJourney =
                _ptNetwork.Journeys.Where
                    (j => j.Id == int.Parse(j.MasterJourneyId)).ToArray());

        #endregion

        #region Member Methods

        /// <summary>
        /// Converts the CIF to a TXC Transmodel Object
        /// </summary>
        public TransXChange Convert()
        {
            // With no journeys nothing is built and PTNetworkWithNoJournyException is thrown
            // below.
            if (CanConvert())
            {
                // The file name comes from the ATCO line's originator, e.g. originator "ABC" gives
                // "ABC.xml"; without an ATCO line it is "TXC.xml".
                _txc.FileName =
                    _ptNetwork.ATCOLine != null
                        ? _ptNetwork.ATCOLine.FileOriginator + ".xml"
                        : "TXC.xml";
                _txc.SchemaVersion = "2.1";
                // "o" is the round-trip ISO 8601 format; creation and modification times come from
                // two separate DateTime.Now calls.
                _txc.CreationDateTime = DateTime.Now.ToString("o");
                _txc.RevisionNumber = "1";
                _txc.ModificationDateTime = DateTime.Now.ToString("o");
                _txc.Modification = "new";

                _progress.Stage = CiftoTXCConvertStage.ServicedOrganisations;

                _txc.ServicedOrganisations = ServicedOrganisationsConverter.Convert(_ptNetwork.ZTLines).OrNullIfEmpty(); // This is an optional element

                _txc.StopPoints = StopPointsConverter.FillStopPoints(_stops); // This is an optional element

                _progress.Stage = CiftoTXCConvertStage.Operators;

                // Operators come from the QP lines when any exist; otherwise one entry is taken
                // from each journey header's operator.
                var operatorConverter = _ptNetwork.QPLines.Any() ? new OperatorConverter(_ptNetwork.QPLines) : new OperatorConverter(_ptNetwork.Journeys.Select(j => j.Header.Operator).ToList());

                _txc.Operators = new Operator {Operators = operatorConverter.FillOperators()};

                // Journey pattern sections are built from master journeys only, not from every
                // journey.
                var journeyPatternConverter = new JourneyPatternConverter(MasterJourneys, _progress);

                _txc.JourneyPatternSections = journeyPatternConverter.FillJourneyPatternSections(_progress); // This is an optional element

                _progress.Stage = CiftoTXCConvertStage.Services;

                var converter =
                    new ServiceConverter(
                        new TXCServiceOptions
                        {
                            QlGroups = _ptNetwork.QLGroups,
                            Journeys = _ptNetwork.Journeys,
                            MasterJourneys = MasterJourneys,
                            QyLines = _ptNetwork.QYLines,
                            QdLines = _ptNetwork.QDLines,
                            ZsLines = _ptNetwork.ZSLines
                        });

                _txc.Services = converter.FillServices(_stops, _modeMapper);

                // The order matters: blank sections go first, so their refs are deleted rather
                // than merged; duplicate removal then renames sections to JPSection-n; those final
                // ids are prefixed onto link ids; and sequence numbering resolves refs by the
                // final section ids.
                RemoveBlanckJps();
                RemoveDuplicateJps();
                AppendJpsIdToTimingLinkId();
                AddSequenceNumber();

                _progress.Stage = CiftoTXCConvertStage.VehicleJourneys;

                var vehicleJourneyConverter =
                    new VehicleJourneyConverter(
                        new TXCVehicleJourneyBaseOptions
                        {
                            Journeys = _ptNetwork.Journeys, 
                            MasterJourneys = MasterJourneys, 
                            QVLines = _ptNetwork.QVLines, 
                            SoCodes = _ptNetwork.ZTLines.Select(z => z.TermCode).Distinct().ToList()
                        }, _txc.Services);

                _txc.VehicleJourneys = vehicleJourneyConverter.FillVehicleJourneys(); // This is an optional element

                return _txc; // return TXC       
            }
            throw new PTNetworkWithNoJournyException();
        }

        /// <summary>
        /// True when the network has at least one journey.
        /// </summary>
        public bool CanConvert() => _ptNetwork.Journeys.Count >= 1;

        private void AppendJpsIdToTimingLinkId()
        {
            foreach (var jps in _txc.JourneyPatternSections)
            {
                // Strips an older "JPSection-<1 to 5 digits>-" prefix before the current section
                // id is added, e.g. link "JPSection-3-L1" in section "JPSection-1" becomes
                // "JPSection-1-L1", and link "L1" also becomes "JPSection-1-L1".
                var rgx = new Regex(@"^JPSection-[0-9]{1,5}-");
                //Fixes issue where old JPS links appear in the ID
                jps.JourneyPatternTimingLinks.ForEach(l =>
                {
                    if (l.Id.StartsWith("JPSection"))
                    {
                        var withoutID = rgx.Replace(l.Id, "");
                        l.Id = withoutID;
                    }

                    l.Id = jps.Id + "-" + l.Id;
                });

                // Groups links in this section by their new id so that repeated ids can be made
                // distinct.
                var dupJPL = jps.JourneyPatternTimingLinks
                    .GroupBy(l => new {l.Id})
                    .Select(grp => new {links = grp.ToList()}).ToList();

                // The counter runs across all groups of one section and restarts for the next
                // section; the first link of each group keeps its id, e.g. ids A, A, B, B become
                // A, A-1, B, B-2.
                var duplicateCount = 0;
                foreach (var grp in dupJPL.Where(g => g.links.Count > 1))
                {
                    for (var i = 1; i < grp.links.Count; i++)
                    {
                        duplicateCount++;
                        grp.links[i].Id = grp.links[i].Id + "-" + duplicateCount;
                    }
                }
            }
        }

        private void RemoveBlanckJps()
        {
            // Ids of sections with no timing links.
            var blankJourneyPatternSections =
                    (from journeyPatternSection in
                        _txc.JourneyPatternSections
                     where journeyPatternSection.JourneyPatternTimingLinks.Count == 0
                     select journeyPatternSection.Id).ToList()
                ;

            // All standard services of all services, flattened so each journey pattern can be
            // visited.
            var standardService = new List<StandardService>();

            foreach (var service in _txc.Services)
            {
                standardService.AddRange(service.StandardServices);
            }

            // Every ref to a blank section is removed from every journey pattern before the
            // sections themselves are removed.
            foreach (var blankJourneyPatternSection in blankJourneyPatternSections)
            {
                foreach (var ss in standardService)
                {
                    ss.JourneyPatterns.ForEach(p =>
                    {
                        p.JourneyPatternSectionRefs.RemoveAll(
                            r => r.Value == blankJourneyPatternSection);
                    });
                }
            }

            _txc.JourneyPatternSections.RemoveAll(
                jsp => jsp.JourneyPatternTimingLinks.Count == 0);
        }

        private void RemoveDuplicateJps()
        {
            // x is the 1-based position of the current section, so Skip(x) compares it only with
            // the sections after it.
            var x = 0;

            var standardService = new List<StandardService>();

            foreach (var service in _txc.Services)
            {
                standardService.AddRange(service.StandardServices);
            }

            var fixedJps = new List<Tuple<string, string>>();

            foreach (var jps in _txc.JourneyPatternSections)
            {
                x++;
                // A section already marked as a duplicate is never used as the kept one, so each
                // duplicate maps to the earliest section with an equal link sequence.
                if (jps.Id.Equals("remove"))
                {
                    continue;
                }

                // Sections count as equal when SequenceEqual finds their timing link lists equal
                // element by element.
                foreach (var secondJps in _txc.JourneyPatternSections.Skip(x)
                    .Where(secondJps => jps.JourneyPatternTimingLinks
                        .SequenceEqual(secondJps.JourneyPatternTimingLinks)))
                {
                    // Records (removed id, kept id) before the id is overwritten with the "remove"
                    // marker.
                    fixedJps.Add(new Tuple<string, string>(secondJps.Id, jps.Id));
                    secondJps.Id = "remove";
                }
            }

            // All marked duplicates are dropped in one pass after the comparison loop.
            _txc.JourneyPatternSections.RemoveAll(jps => jps.Id.Equals("remove"));

            // Every section ref of every journey pattern, collected so the id changes below can be
            // applied to them.
            var refs = new List<JourneyPatternSectionRefs>();

            foreach (var op in standardService)
            {
                op.JourneyPatterns.ForEach(
                    p => { refs.AddRange(p.JourneyPatternSectionRefs); });
            }



            // Redirects refs from each removed section to the section it was merged into.
            foreach (var item in fixedJps)
            {
                foreach (var journeyPatternSectionRef in
                    refs.Where(journeyPatternSectionRef => journeyPatternSectionRef.Value.Equals(item.Item1)))
                {
                    journeyPatternSectionRef.Value = item.Item2;
                }
            }

            // Renumbers the remaining sections in list order, e.g. kept sections "A" and "C"
            // become "JPSection-1" and "JPSection-2", and the rename pairs are then applied to the
            // refs in that same order.
            x = 0;

            var renamedJps = new List<Tuple<string, string>>();

            foreach (var jps in _txc.JourneyPatternSections)
            {
                x++;
                renamedJps.Add(new Tuple<string, string>(jps.Id, $"JPSection-{x}"));
                jps.Id = $"JPSection-{x}";
            }

            foreach (var item in renamedJps)
            {
                foreach (var journeyPatternSectionRef in
                    refs.Where(journeyPatternSectionRef => journeyPatternSectionRef.Value.Equals(item.Item1)))
                {
                    journeyPatternSectionRef.Value = item.Item2;
                }
            }
        }

        private void AddSequenceNumber()
        {
            foreach (var service in _txc.Services)
            {
                foreach (var standardService in service.StandardServices)
                {
                    foreach (var journeyPattern in standardService.JourneyPatterns)
                    {
                        // Numbering restarts for each journey pattern and follows the links of its
                        // referenced sections in ref order, then in link order.
                        var x = 0;
                        var links = journeyPattern.JourneyPatternSectionRefs
                            .SelectMany(jpsr => _txc.JourneyPatternSections.Where(jps => jps.Id.Equals(jpsr.Value)), (jpsr, jps) => new {jpsr, jps})
                            .SelectMany(pair => pair.jps.JourneyPatternTimingLinks, (pair, jptl) => jptl);
                        foreach (var l in links)
                        {
                            // Each link's first From gets x+1 and its first To gets x+2, so
                            // consecutive links chain: the first link runs 1 to 2, the second 2 to
                            // 3. First() throws if a link has no From or To.
                            l.Froms.First().SequenceNumber = (x + 1).ToString();
                            l.Tos.First().SequenceNumber = (x + 2).ToString();
                            x++;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
