/*
 * Commands for preprocessing timetable data before import, covering added notes and exceptions,
 * normalising, removing lines, dropping records and replacing values.
 */
namespace Privora.IO.Contract
{
    public enum PreProcessCommadType
    {
        /// <summary>
        /// Members take implicit values in declaration order, starting from AddRouteNote at 0, so
        /// inserting one renumbers all later members and stored integers no longer match.
        /// </summary>
        AddRouteNote,
        AddOperatorNote,
        AddNote,
        AddExceptions,
        AddExceptionsToSpecifiedServices,
        SetVehicleTypeExcept,
        NormaliseTimes,
        NormaliseOriginDestinationRecords,
        RemoveStartsWith,
        RemoveUnknownLines,
        RemoveExceptStartsWith,
        RemoveDuplicatesStartsWith,
        DropStops,
        DropRoutes,
        DropOperator,
        DropOperatorRoute,
        DropPassedJourneys,
        DropExceptOperators,
        DropPassedExceptions,
        DropRouteDescription,
        ReplaceStop,
        ReplaceOperator,
        ReplaceVehicleType,
        ReplaceDirectionFlag,
        ReplaceUnknownLineTo,
        ReplaceJourneyEndDate,
        ReplaceOperatorByRoute,
        ReplaceJourneyEndDateByOperator,
        ReplaceJourneyEndDateByOperatorAndServiceId,
        ReplaceVehicleTypeByRouteNumber,
        CreationTime,
        LastModification,
        AdminArea,
        DropJourney,
        DropByAgency,
        DropByJourneyLength,
        DropByServiceIdAndOperator,
        DropLocationChanges,
        RemoveAllBeforeFirstDepStop,
        ReplaceAdminAreaByOperator,
        ReplaceByCCMemberByServiceId,
        ReplaceIsPopularByServiceId,
        ReplaceJourneyEndDateByOperatorAndServiceIdWithinPeriod,
        ReplaceJourneyEndDateByServiceId,
        ReplaceJourneyIdByServiceId,
        ReplaceSchemaRevisionDate,
        ReplaceSchemeCodeByServiceIdAndOperator,
        /// <summary>
        /// Unknown is the last value, not zero, so an unset command reads AddRouteNote.
        /// </summary>
        Unknown
    }
}
