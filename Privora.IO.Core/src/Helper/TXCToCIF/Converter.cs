/*
 * Builds a PTNetwork from a TransXChange document: journey pattern sections yield an empty ATCO
 * line plus journeys from QSConverter, and, when requested and stop points exist, QL groups from
 * the extracted stops.
 */
using Privora.IO.Contract;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Core.Helper.TXCToCIF;

public class Converter
{
    private readonly TransXChange _txc;

    public Converter(TransXChange txc)
    {
        _txc = txc;
    }

    public PTNetwork Convert(bool withStopLoading = false)
    {
        var network = new PTNetwork(false);

        // Without journey pattern sections the network gets no line or journeys, yet stops can
        // still load below.
        if (CanConvert())
        {
            network.ATCOLine = CreateATCOLine();
            // Only the tuple's first item is kept.
            network.Journeys.AddRange(new QSConverter().Create(_txc, "Coach").Item1);

        }

        if (withStopLoading && _txc.StopPoints.StopPoints.Any())
        {
            var stops = TXCtoCIFHelper.ExtractStops(_txc.StopPoints.StopPoints);
            var qlGenerator = new QLGenerator();
            var qlGroups = qlGenerator.Create(stops, new Dictionary<string, string>());

            network.QLGroups.AddRange(qlGroups);
        }
        return network;
    }

    public bool CanConvert()
    {
        return _txc.JourneyPatternSections.Any();
    }

    private static ATCOLine CreateATCOLine()
    {
        return new ATCOLine("");
    }
}
