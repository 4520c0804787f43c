using System.Collections.Generic;
using System.Linq;
using Core.Contract.Interfaces.Spitfire;
using GARLELIO.Services.Data.Entities;

namespace Core.Service.Spitfire
{
    /// <summary>
    /// The origin sets of the project database.
    /// </summary>
    public class OriginHeaderService : HeaderedBaseService, IOriginHeaderService
    {
        public object GetSingle(int id)
        {
            using (var spitfireContext = DbContextFactory.CreateContextBasedonActiveProject())
            {
                return spitfireContext.OriginHeaders.Single(x => x.OriginHeaderId == id);
            }
        }

        public string GetNameById(int? id)
        {
            using (var spitfireContext = DbContextFactory.CreateContextBasedonActiveProject())
            {
                return spitfireContext.OriginHeaders.Where(x => x.OriginHeaderId == id).Select(x => x.Name).FirstOrDefault();
            }
        }
    }

    /// <summary>
    /// The destination sets of the project database.
    /// </summary>
    public class DestinationHeaderService : HeaderedBaseService, IDestinationHeaderService
    {
        public object GetSingle(int id)
        {
            using (var spitfireContext = DbContextFactory.CreateContextBasedonActiveProject())
            {
                return spitfireContext.DestinationHeaders.Single(x => x.DestinationHeaderId == id);
            }
        }

        public string GetNameById(int? id)
        {
            using (var spitfireContext = DbContextFactory.CreateContextBasedonActiveProject())
            {
                return spitfireContext.DestinationHeaders.Where(x => x.DestinationHeaderId == id).Select(x => x.Name).FirstOrDefault();
            }
        }
    }

    /// <summary>
    /// The values of PTAL comparison jobs.
    /// </summary>
    public class PTALDatabaseService : HeaderedBaseService, IPTALDatabaseService
    {
        public IEnumerable<PTALResult> GetByResultHeaderId(int ptalResultHeaderId)
        {
            using (var spitfireContext = DbContextFactory.CreateContextBasedonActiveProject())
            {
                return spitfireContext.PTALResults.Where(x => x.PTALResultHeaderId == ptalResultHeaderId).ToList();
            }
        }
    }

    /// <summary>
    /// The results of jobs; ResultHeaderService reads them itself.
    /// </summary>
    public class ResultService : HeaderedBaseService, IResultService
    {
    }

    /// <summary>
    /// The trip times of PT networks; PTNetworkService reads them itself.
    /// </summary>
    public class TripTimeService : HeaderedBaseService, ITripTimeService
    {
    }
}
