/*
 * Chooses which GTFS fare model to write: none, V1 or V2.
 */
namespace Privora.IO.Core.Helper.PTNetworkToGTFS.Contracts
{
    public enum GTFSFareTypeEnum
    {
        None,
        FareV1,
        FareV2
    }
}
