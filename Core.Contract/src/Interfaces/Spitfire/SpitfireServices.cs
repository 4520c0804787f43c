using System.Collections.Generic;
using Core.Contract.Spitfire;
using GARLELIO.Services.Data.Entities;
using ThinkGeo.Core;

namespace Core.Contract.Interfaces.Spitfire
{
    public interface IPTNetworkService : IHeaderedService
    {
        /// <summary>
        /// The bounding box of the stops; with no stops, the unit rectangle (0,1)-(1,0).
        /// </summary>
        RectangleShape CalculateExtent(IEnumerable<PointShape> stops);
    }

    /// <summary>
    /// Reads and maps calculation jobs and their PTAL comparisons.
    /// </summary>
    public interface IResultHeaderService : IHeaderedService
    {
        ResultHeaderContract MapToContractObject(ResultHeader item);

        ResultHeader MapToEntityObject(ResultHeaderContract item);

        IEnumerable<ResultHeaderContract> GetAll();

        IEnumerable<PTALResultHeaderContract> GetAllPTAL();

        void DeletePTAL(int headerId);

        /// <summary>
        /// Reads one page of a job's report, starting at start and holding up to size items;
        /// GetResultReportCount gives the total for paging.
        /// </summary>
        List<ResultReportItem> GetResultReportByPage(int resultHeaderId, int start, int size);

        int GetResultReportCount(int resultHeaderId);

        ResultReport GetResultReportHeader(int resultHeaderId);

        /// <summary>
        /// Takes the id as a string, unlike the integer ids of the other members.
        /// </summary>
        Dictionary<string, string> GetOtherInfoes(string id);

        Dictionary<string, string> GetPTALOtherInfoes(PTALResultHeaderContract ptalResultHeaderContract);
    }

    public interface IOriginHeaderService : IHeaderedService
    {
    }

    public interface IDestinationHeaderService : IHeaderedService
    {
    }

    /// <summary>
    /// Reads the values of one PTAL comparison.
    /// </summary>
    public interface IPTALDatabaseService
    {
        IEnumerable<PTALResult> GetByResultHeaderId(int ptalResultHeaderId);
    }

    public interface IResultService
    {
    }

    public interface ITripTimeService
    {
    }
}
