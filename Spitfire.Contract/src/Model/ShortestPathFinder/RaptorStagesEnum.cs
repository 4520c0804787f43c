/*
 * Progress delegate and stage enum for Raptor runs. Stages are numbered 1 to 8, so 0 names no
 * stage. Each main stage carries a Description attribute that holds its display label.
 */
namespace Spitfire.Contract.Model.ShortestPathFinder
{
    public delegate void RaptorProgressEventHandler(RaptorProgressEventArgs e);
    public enum RaptorStagesEnum
    {
        [System.ComponentModel.Description("Preprocessing Network")]
        PreProcessing = 1,
        [System.ComponentModel.Description("Calculating Walk From Origins To Destinations")]
        WalkOriginToDestination = 2,
        [System.ComponentModel.Description("Calculating Walk Between Stops")]
        WalkStopToStop = 3,
        [System.ComponentModel.Description("Calculating Walk From Origins To Stops")]
        WalkOriginToStop = 4,
        [System.ComponentModel.Description("Calculating Walk From Stops To Destinations")]
        WalkStopToDestination = 5,
        [System.ComponentModel.Description("PT Calculations")]
        RaptorQuery = 6,
        [System.ComponentModel.Description("Generating Report")]
        RaptorReport = 7,
        [System.ComponentModel.Description("Calculating Walk Times")]
        WalkTimeCalculation = 8,
        /// <summary>
        /// These aliases add no stages. DirectWalk_Net is 2 and Journey is 7, so a handler receives
        /// the same value whichever name was used.
        /// </summary>
        DirectWalk_Net = WalkOriginToDestination,
        PointToPoint_Direct = WalkStopToStop,
        PointToPoint_WalkToStops = WalkOriginToStop,
        PointToPoint_StopsToWalk = WalkStopToDestination,
        ExecutingQueries = RaptorQuery,
        Journey = RaptorReport
    };
}
