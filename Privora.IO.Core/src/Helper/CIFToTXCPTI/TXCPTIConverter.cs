/*
 * Converts a parsed CIF public transport network, supplied through the options, into a
 * TransXChange PTI document. Convert fills one shared document in stages: header fields, serviced
 * organisations, stop points, operators, routes with route sections, journey pattern sections and
 * services. Clean-up passes then drop empty and duplicate sections, renumber ids, set route
 * descriptions, the licence number and sequence numbers, and finally vehicle journeys are built
 * from the finished services. Each pass reads ids written by the one before, so the order in
 * Convert matters, and the master journeys are computed once and reused by every converter.
 */
using Privora.IO.Contract;
using Privora.IO.Contract.Model.TXC_PTI;
using Privora.IO.Core.Helper.CIFToTXC;
using Privora.IO.Core.Helper.CIFToTXCPTI.Accessibility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Privora.IO.Core.Helper.CIFToTXCPTI
{
  public class TXCPTIConverter
  {
    private readonly TransXChangePTI _txc = new();
    private readonly CiftoTXCConvertProgress _progress;
    private readonly ITXCPTIConverterOptions _tXCPTIConverterOptions;

    /// <summary>
    /// Cache behind MasterJourneys; filled on first access and never reset.
    /// </summary>
    private QsVehicleJourney[] _masterJourney;

    public TXCPTIConverter(ITXCPTIConverterOptions tXCPTIConverterOptions)
    {
      _tXCPTIConverterOptions = tXCPTIConverterOptions;
      _progress = new CiftoTXCConvertProgress(tXCPTIConverterOptions.Worker);

      // Runs at construction so that a bad mode mapping throws before any conversion work starts.
      ValidateMapper();
    }

    /// <summary>
    /// Only the mapped target modes (dictionary values) are checked, lowercased, against the
    /// allowed list; keys are not checked, and a null mapper is accepted.
    /// </summary>
    private void ValidateMapper()
    {
      Dictionary<string, string> mapper = _tXCPTIConverterOptions.ModeMapper;

      if (mapper == null)
        return;

      List<string> modes = mapper.Select(m => m.Value).ToList();

      modes.ForEach(m =>
      {
        if (!ServiceConverter.AllowedServiceModes().Contains(m.ToLower()))
          throw new ArgumentException($"Mode Mapper contains invalid modes. {Environment.NewLine}This is the list of valid modes: {Environment.NewLine}{string.Join(",", ServiceConverter.AllowedServiceModes())}");
      });
    }

    /// <summary>
    /// A journey is a master when its Id equals its parsed MasterJourneyId, e.g. Id 5 with "5" is
    /// kept and Id 6 with "5" is not; int.Parse throws if any MasterJourneyId is not numeric.
    /// </summary>
    public QsVehicleJourney[] MasterJourneys => _masterJourney ??= _tXCPTIConverterOptions.PtNetwork.Journeys.Where(j => j.Id == int.Parse(j.MasterJourneyId)).ToArray();

    /// <summary>
    /// A null journey list makes the lifted comparison false rather than throwing.
    /// </summary>
    public bool CanConvert() => _tXCPTIConverterOptions.PtNetwork.Journeys?.Count >= 1;

    public TransXChangePTI Convert()
    {
      if (CanConvert())
      {
        // The file name is the ATCO line's originator plus ".xml", falling back to "TXC.xml" when
        // there is no ATCO line.
        _txc.FileName = _tXCPTIConverterOptions.PtNetwork.ATCOLine != null ? _tXCPTIConverterOptions.PtNetwork.ATCOLine.FileOriginator + ".xml" : "TXC.xml";
        _txc.SchemaVersion = "2.4";
        _txc.CreationDateTime = TXCPTIDateHelper.GetPTIDateFormatForCurrentDateTime();
        _txc.RevisionNumber = "1";
        _txc.ModificationDateTime = TXCPTIDateHelper.GetPTIDateFormatForCurrentDateTime();
        _txc.Modification = "new";
        _txc.RegistrationDocument = false.ToString().ToLower();
        _progress.Stage = CiftoTXCConvertStage.ServicedOrganisations;

        _txc.ServicedOrganisations = ServicedOrganisationsConverter.Convert(_tXCPTIConverterOptions.PtNetwork.ZTLines);

        // Only stops used by journeys are kept; the same dictionary feeds the stop points and the
        // route converter.
        Dictionary<string, NaPTANStop> naptanStops = GetNaptanStopsFromCifFile();
        _txc.StopPoints = StopPointsConverter.FillStopPoints(naptanStops);

        _progress.Stage = CiftoTXCConvertStage.Operators;

        // Operators come from the QP lines when there are any; otherwise they come from every
        // journey header's operator.
        TXCPTIOperatorConverter txcpPtiOperatorConverter = _tXCPTIConverterOptions.PtNetwork.QPLines.Any() ?
          new(_tXCPTIConverterOptions.PtNetwork.QPLines, _tXCPTIConverterOptions.NocLicenceMapUsedInCifFile) :
          new(_tXCPTIConverterOptions.PtNetwork.Journeys.Select(j => j.Header.Operator).ToList(), _tXCPTIConverterOptions.NocLicenceMapUsedInCifFile);

        _txc.Operators = new OperatorPTI() { Operators = txcpPtiOperatorConverter.FillOperators() };

        TXCPTIRouteConverter txcpRouteConverter = new(MasterJourneys, naptanStops, _progress);
        _txc.RouteSections = txcpRouteConverter.RouteSections;
        _txc.Routes = txcpRouteConverter.Routes.Values.ToList();

        List<RouteLinkPTI> allRouteLinks = new();

        // The journey pattern converter needs all route links across sections as one flat list.
        txcpRouteConverter.RouteSections.ForEach(rs => allRouteLinks.AddRange(rs.RouteLinks));

        JourneyPatternConverter journeyPatternConverter = new(MasterJourneys, _progress, allRouteLinks);
        _txc.JourneyPatternSections = journeyPatternConverter.FillJourneyPatternSections(_progress);

        _progress.Stage = CiftoTXCConvertStage.Services;

        TXCPTIServiceConverter txcpServiceConverter = new(new TXCServiceOptions()
        {
          QlGroups = _tXCPTIConverterOptions.PtNetwork.QLGroups,
          Journeys = _tXCPTIConverterOptions.PtNetwork.Journeys,
          MasterJourneys = MasterJourneys,
          QyLines = _tXCPTIConverterOptions.PtNetwork.QYLines,
          QdLines = _tXCPTIConverterOptions.PtNetwork.QDLines,
          ZsLines = _tXCPTIConverterOptions.PtNetwork.ZSLines,
          NocLicenseMapUsedInCifFile = _tXCPTIConverterOptions.NocLicenceMapUsedInCifFile,
          TxcRouteReferences = txcpRouteConverter.Routes.ToDictionary(d => d.Key, d => d.Value.Id),
          Accessibility145s = ImportIF145File(_tXCPTIConverterOptions.Accessibility145sFileName),
          Accessibility156s = ImportIF156File(_tXCPTIConverterOptions.Accessibility156sFileName)
        });

        _txc.Services = txcpServiceConverter.FillServices(_tXCPTIConverterOptions.Stops, _tXCPTIConverterOptions.ModeMapper);

        // Order matters: empty sections go first so they are not compared as duplicates, dedup
        // renumbers sections to JPSection-n, and the timing-link and sequence passes rely on those
        // final ids.
        RemoveBlanckJps();
        RemoveDuplicateJps();
        AppendJpsIdToTimingLinkId();
        UpdateRouteDescription();
        UpdateLicenceNumber();
        AddSequenceNumber();
        _progress.Stage = CiftoTXCConvertStage.VehicleJourneys;

        TXCPTIVehilceJourneyConverter txcpVehicleJourneyConverter = new(new TXCVehicleJourneyBaseOptions()
        {
          Journeys = _tXCPTIConverterOptions.PtNetwork.Journeys,
          MasterJourneys = MasterJourneys,
          QVLines = _tXCPTIConverterOptions.PtNetwork.QVLines,
          SoCodes = _tXCPTIConverterOptions.PtNetwork.ZTLines.Select(z => z.TermCode).Distinct().ToList()
        }, _txc.Services, _tXCPTIConverterOptions.NocLicenceMapUsedInCifFile);

        _txc.VehicleJourneys = txcpVehicleJourneyConverter.FillVehicleJourneys();

        return _txc;
      }

      // Thrown when the network has no journeys, so a document is never returned empty.
      throw new PTNetworkWithNoJournyException();
    }

    /// <summary>
    /// Every iteration writes to the first operator, so only the last service's value remains, e.g.
    /// ServiceCode "ABC:123" with PrivateCode "X1" gives "ABC:X1".
    /// </summary>
    private void UpdateLicenceNumber()
    {

      foreach (ServicePTI service in _txc.Services)
      {
        _txc.Operators.Operators.FirstOrDefault().LicenceNumber = service.ServiceCode.Split(':').First() + ":" + service.PrivateCode;
      }

    }

    /// <summary>
    /// Pads the NOC so short codes get one more zero, e.g. "ABCD" with "R1" gives "UZ000ABCD:R1"
    /// and "ABC" gives "UZ0000ABC:R1".
    /// </summary>
    public static string CreateUnRegisteredServiceLicenceNumber(string noc, string referenceCode)
    {
      string zro = noc.Length >= 4 ? "000" : "0000";

      return "UZ" + zro + noc + ":" + referenceCode;
    }



    private static List<Privora.IO.Contract.Model.TXC.Accessibility.AccessibilityIF145> ImportIF145File(string filename)
    {
      return AccessibilityService.ImportIF145File(filename);
    }

    private static List<Privora.IO.Contract.Model.TXC.Accessibility.AccessibilityIF156> ImportIF156File(string filename)
    {
      return AccessibilityService.ImportIF156File(filename);
    }

    /// <summary>
    /// Numbering restarts for each journey pattern and runs over the timing links of its sections
    /// in reference order; the first From and To of link k (counting from 0) get k+1 and k+2, so
    /// three links read 1→2, 2→3, 3→4.
    /// </summary>
    private void AddSequenceNumber()
    {
      foreach (ServicePTI service in _txc.Services)
      {
        foreach (StandardServicePTI standardServices in service.StandardServices)
        {
          foreach (JourneyPatternPTI journeyPattern in standardServices.JourneyPatterns)
          {
            int s = 0;

            // Joins each section reference to the section with that id; after RemoveDuplicateJps
            // the ids are unique, so each reference yields one section's links.
            var links = journeyPattern.JourneyPatternSectionRefs.
                            SelectMany(jpsr => _txc.JourneyPatternSections.Where(jps => jps.Id.Equals(jpsr.Value)),
                                       (jpsr, jps) => new { jpsr, jps }).SelectMany(a => a.jps.JourneyPatternTimingLinks, (a, jptl) => jptl);
            foreach (JourneyPatternTimingLink link in links)
            {
              link.Froms.First().SequenceNumber = (s + 1).ToString();
              link.Tos.First().SequenceNumber = (s + 2).ToString();

              s++;
            }

          }
        }
      }
    }

    /// <summary>
    /// Timing link ids are made unique by prefixing their section id, e.g. "JPSection-2-L7" in
    /// section "JPSection-4" becomes "L7" and then "JPSection-4-L7".
    /// </summary>
    private void AppendJpsIdToTimingLinkId()
    {
      foreach (JourneyPatternSection jps in _txc.JourneyPatternSections)
      {
        Regex rgx = new("^JPSection-[0-9]{1,5}-");
        jps.JourneyPatternTimingLinks.ForEach(l =>
        {
          if (l.Id.StartsWith("JPSection"))
          {
            // Strips a prefix left by an earlier pass so prefixes do not stack; ids that start
            // with "JPSection" but do not match the pattern are left as they are.
            string oldid = rgx.Replace(l.Id, "");
            l.Id = oldid;
          }

          l.Id = jps.Id + "-" + l.Id;
        });

        // Groups links that still share an id within the same section.
        var tmp = jps.JourneyPatternTimingLinks.GroupBy(l => new { l.Id }).Select(grp => new { links = grp.ToList() }).ToList();

        // One counter for the whole section, so the second links of two duplicate groups get "-1"
        // and "-2"; the first link of each group keeps its id.
        int startswith = 0;

        //NOTE: Jp with more than 1 id should get sequence number like jp-1-1 , jp-1-2 , jp-1-3
        foreach (var jpSectionGroup in tmp.Where(g => g.links.Count > 1))
        {
          for (int i = 1; i < jpSectionGroup.links.Count; i++)
          {
            startswith++;
            jpSectionGroup.links[i].Id = jpSectionGroup.links[i].Id + "-" + startswith.ToString();
          }
        }
      }
    }

    /// <summary>
    /// Looks up each stop location used by any journey in the options' stop table, skipping
    /// locations the table lacks; the result is ordered by location code.
    /// </summary>
    private Dictionary<string, NaPTANStop> GetNaptanStopsFromCifFile()
    {
      Dictionary<string, NaPTANStop> stopsInCif = new();

      // The query is lazy, so the ContainsKey check sees stops added in earlier iterations and
      // each location is added only once.
      foreach (BaseQSStop stop in _tXCPTIConverterOptions.PtNetwork.Journeys.SelectMany(j => j.Stops.Where(s => _tXCPTIConverterOptions.Stops.ContainsKey(s.Location) && !stopsInCif.ContainsKey(s.Location))))
      {
        stopsInCif.Add(stop.Location, _tXCPTIConverterOptions.Stops[stop.Location]);
      }

      return stopsInCif.OrderBy(s => s.Key).ToDictionary(s => s.Key, s => s.Value);
    }

    /// <summary>
    /// Removes sections without timing links and every journey pattern reference to them, so no
    /// reference points to a deleted section.
    /// </summary>
    private void RemoveBlanckJps()
    {
      var blankJps = _txc.JourneyPatternSections.Where(journeyPatternSection => journeyPatternSection.JourneyPatternTimingLinks.Count == 0).Select(journeyPatternSection => journeyPatternSection.Id).ToList();

      List<StandardServicePTI> standardServices = new();

      foreach (var service in _txc.Services)
      {
        standardServices.AddRange(service.StandardServices);
      }

      foreach (string blankJourneyPatternSection in blankJps)
      {
        foreach (StandardServicePTI standardService in standardServices)
        {
          standardService.JourneyPatterns.ForEach(p => p.JourneyPatternSectionRefs.RemoveAll(r => r.Value == blankJourneyPatternSection));
        }
      }

      _txc.JourneyPatternSections.RemoveAll(jsp => jsp.JourneyPatternTimingLinks.Count == 0);
    }

    /// <summary>
    /// Merges sections whose timing link sequences are equal under SequenceEqual, redirects
    /// references to the surviving section, then renames all sections to JPSection-1, JPSection-2,
    /// … in list order.
    /// </summary>
    private void RemoveDuplicateJps()
    {

      int i = 0;

      List<StandardServicePTI> standardServices = new();

      foreach (var service in _txc.Services)
      {
        standardServices.AddRange(service.StandardServices);
      }

      List<Tuple<string, string>> allRemovedJourneyPatternSections = new();

      //removing duplicates 

      foreach (JourneyPatternSection jps in _txc.JourneyPatternSections)
      {
        i++;

        // Sections already marked as duplicates are skipped, so a later duplicate always maps to
        // the first section of its group.
        if (jps.Id.Equals("remove")) continue;

        foreach (JourneyPatternSection secondJps in _txc.JourneyPatternSections.Skip(i).Where(secondJps => jps.JourneyPatternTimingLinks.SequenceEqual(secondJps.JourneyPatternTimingLinks)))
        {
          // The old id is recorded before it is overwritten with the removal marker.
          allRemovedJourneyPatternSections.Add(new Tuple<string, string>(secondJps.Id, jps.Id));
          secondJps.Id = "remove";
        }
      }

      _txc.JourneyPatternSections.RemoveAll(jps => jps.Id.Equals("remove"));

      // The reference objects are shared with the journey patterns, so changing Value here updates
      // the patterns directly.
      List<JourneyPatternSectionRefs> refs = new();

      foreach (StandardServicePTI standardService in standardServices)
      {
        standardService.JourneyPatterns.ForEach(p => refs.AddRange(p.JourneyPatternSectionRefs));
      }

      foreach (Tuple<string, string> item in allRemovedJourneyPatternSections)
      {
        //NOTE: We need update jp refs for each removed jp sections
        foreach (JourneyPatternSectionRefs journeyPatternSectionRef in refs.Where(journeyPatternSectionRef => journeyPatternSectionRef.Value.Equals(item.Item1)))
        {
          journeyPatternSectionRef.Value = item.Item2;
        }
      }

      //Now using ids numbers 

      i = 0;

      // Pairs each section's id before renumbering with its new name, so references can be
      // rewritten in the loop below.
      List<Tuple<string, string>> allNormaliedJps = new();

      foreach (JourneyPatternSection jps in _txc.JourneyPatternSections)
      {

        i++;

        allNormaliedJps.Add(new Tuple<string, string>(jps.Id, $"JPSection-{i}"));
        jps.Id = $"JPSection-{i}";

      }

      foreach (Tuple<string, string> item in allNormaliedJps)
      {
        foreach (JourneyPatternSectionRefs journeyPatternSectionRef in refs.Where(journeyPatternSectionRef => journeyPatternSectionRef.Value.Equals(item.Item1)))
        {
          journeyPatternSectionRef.Value = item.Item2;
        }
      }
    }

    /// <summary>
    /// Only the first standard service of the first service is used; each of its journey patterns
    /// writes its destination display onto the route it references, so when several patterns share
    /// a route the last one wins.
    /// </summary>
    private void UpdateRouteDescription()
    {
      _txc.Services?.FirstOrDefault()?
        .StandardServices?.FirstOrDefault()?
        .JourneyPatterns.ForEach(jp => _txc.Routes.Where(r => r.Id == jp.RouteRef).FirstOrDefault().Description = jp.DestinationDisplay);
    }
  }
}
