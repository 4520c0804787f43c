using System.Linq;
using Core.Contract.Spitfire;
using GARLELIO.Services.Data.Entities;

namespace Core.Service.Spitfire
{
    /// <summary>
    /// Jobs as headers, and the rows of a job's result report.
    /// </summary>
    public partial class ResultHeaderService
    {
        public object GetSingle(int id)
        {
            using (var spitfireContext = DbContextFactory.CreateContextBasedonActiveProject())
            {
                return MapToContractObject(spitfireContext.ResultHeaders.Single(x => x.ResultHeaderId == id));
            }
        }

        public string GetNameById(int? id)
        {
            using (var spitfireContext = DbContextFactory.CreateContextBasedonActiveProject())
            {
                return spitfireContext.ResultHeaders.Where(x => x.ResultHeaderId == id).Select(x => x.Name).FirstOrDefault();
            }
        }

        /// <summary>
        /// The origin-destination values of the job, as a query the callers order and page. It
        /// runs on a context of its own, which lives as long as the query.
        /// </summary>
        private IQueryable<ResultReportContract> GetResultReportQueryable(int resultHeaderId)
        {
            return DbContextFactory.CreateContextBasedonActiveProject().Results
                .Where(r => r.ResultHeaderId == resultHeaderId)
                .Select(r => new ResultReportContract { OriginId = r.OriginId, DestinationId = r.DestinationId, Value = r.Value });
        }

        private ResultReport InitiateResultReport(ResultHeader header)
        {
            return new ResultReport
            {
                ResultHeaderId = header.ResultHeaderId,
                Name = header.Name,
                OriginHeaderName = _originHeaderService.GetNameById(header.OriginHeaderId),
                DestinationHeaderName = _destinationHeaderService.GetNameById(header.DestinationHeaderId)
            };
        }
    }
}
