using System.Collections.Generic;
using System.Reflection;
using AutoMapper;
using AutoMapper.Configuration;
using Core.Contract.Spitfire;
using Privora.IO.Contract;
using GARLELIOEntities = GARLELIO.Services.Data.Entities;
using Lite = Privora.IO.Contract.CIF.Lite;

namespace Core.Service.Spitfire
{
    /// <summary>
    /// The maps between the project database's entities and the PT network objects and job
    /// contracts, member by member of the same name.
    /// </summary>
    public class SpitfireMappingProfile : Profile
    {
        public SpitfireMappingProfile()
        {
            WithoutSourceExtensionMethods(this);
            CreateMap<GARLELIOEntities.Service, Lite.Service>();
            CreateMap<GARLELIOEntities.AccessibilityBooking, Lite.OperatorAccessibilityBooking>();
            CreateMap<GARLELIOEntities.ServiceAssistanceService, Lite.AssistanceService>();
            CreateMap<GARLELIOEntities.ServiceServiceFacilitySet, ServiceFacilitySet>();
            CreateMap<GARLELIOEntities.AccessVehicleEquipment, Lite.AccessVehicleEquipment>();
            CreateMap<GARLELIOEntities.VehiclePassengerInfoEquipment, Lite.VehiclePassengerInfoEquipment>();
            CreateMap<GARLELIOEntities.WheelchairVehicleEquipment, Lite.WheelchairVehicleEquipment>();
            // The trip times are read on their own (GetTripTimes).
            CreateMap<GARLELIOEntities.TripHeader, Lite.TripHeader>().ForMember(des => des.TripTimes, opt => opt.Ignore());
            CreateMap<GARLELIOEntities.TripHeaderAssistanceService, Lite.AssistanceService>();
            CreateMap<GARLELIOEntities.TripHeaderServiceFacilitySet, ServiceFacilitySet>();
            CreateMap<GARLELIOEntities.RouteStop, Lite.RouteStop>();
            CreateMap<GARLELIOEntities.Stop, Lite.Stop>();

            // Results is ignored so the map never copies that collection into the contract.
            CreateMap<GARLELIOEntities.ResultHeader, ResultHeaderContract>().ForMember(des => des.Results, opt => opt.Ignore());
            CreateMap<ResultHeaderContract, GARLELIOEntities.ResultHeader>();
            CreateMap<GARLELIOEntities.PTALResultHeader, PTALResultHeaderContract>().ForMember(des => des.Results, opt => opt.Ignore());
            CreateMap<ResultReportContract, ResultReportItem>();
        }

        /// <summary>
        /// Members map from properties only: this AutoMapper's search of System.Linq's extension
        /// methods for source members fails on the newer runtime's generic ones.
        /// </summary>
        public static void WithoutSourceExtensionMethods(IProfileExpression profile)
        {
            ((List<MethodInfo>)((IProfileConfiguration)profile).SourceExtensionMethods).Clear();
        }
    }
}
