/*
 * Builds a list of QCLine records tagged "N" from cluster stops, sorted by their Line value. It
 * extends the caller's list with extra entries whose ATCOCode comes from the PhysicalID or the
 * Code, then removes repeated (Code, Name, ATCOCode) triples.
 */
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract;

namespace Privora.IO.Core.Helper
{
    public class AdditionalQsGenerator
    {
        public List<QCLine> Create(List<StopsInCluster> stopsInClusters)
        {
            // Taken before the list grows: one stop per (Code, Name) pair, re-added below with
            // ATCOCode set to its Code.
            var duplicates = new List<StopsInCluster>(stopsInClusters.GroupBy(s => new { s.Code, s.Name, }).Select(qs => qs.First()).ToList());

            // Each PhysicalID must be non-null, since StartsWith is called on it; the new entries
            // go into the caller's own list, not a copy.
            new List<StopsInCluster>(stopsInClusters.Where(s => s.PhysicalID.StartsWith("9000")).GroupBy(s => new { s.Code, s.Name, s.PhysicalID }).Select(qs => qs.First()).ToList())
                .ForEach(s => stopsInClusters.Add(new StopsInCluster()
            {
                Code = s.Code,
                Name = s.Name,
                ATCOCode = s.PhysicalID,
            }));

            duplicates.ForEach(s => stopsInClusters.Add(new StopsInCluster { Code = s.Code, Name = s.Name, ATCOCode = s.Code}));

            var retval = new List<StopsInCluster>(stopsInClusters.GroupBy(s => new { s.Code, s.Name, s.ATCOCode }).Select(qs => qs.First()).ToList());

            var result = new List<QCLine>();
            retval.ForEach(s => result.Add(new QCLine("N", s.Code, s.Name, s.ATCOCode)));
            result = result.OrderBy(s => s.Line).ToList();
            
            return result;
        }
    }
}
