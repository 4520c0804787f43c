/*
 * A service built from a QS line takes its operator ID and service number, using the number as
 * both Number and HeadSign. The parameterless constructor sets ImportedDate to DateTime.Now, and
 * the QS constructor then overwrites it with today's date at midnight.
 */
using System;
using System.Collections.Generic;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class Service:BaseService
    {
        public List<RouteHeader> RouteHeaders { get; set; } = new List<RouteHeader>();

        public Service()
        {
            ImportedDate = DateTime.Now;
        }

        public Service(int ptNetworkId, int id, string lineQS) : this()
        {
            ServiceId = id;
            PTNetworkId = ptNetworkId;
            OperatorId = lineQS.QSServiceOperatorId();
            HeadSign = lineQS.QSServiceNumber();
            Number = lineQS.QSServiceNumber();
            ImportedDate = DateTime.Now.Date;
        }


    }
}
