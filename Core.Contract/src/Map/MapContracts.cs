using System;
using GalaSoft.MvvmLight.Messaging;

namespace Core.Contract
{
    /// <summary>
    /// The messenger the windows and the map talk through.
    /// </summary>
    public static class AppMessager
    {
        public static IMessenger Messenger { get; } = new Messenger();
    }

    /// <summary>
    /// One scale the map zooms to, by level.
    /// </summary>
    public class ScaleItem
    {
        public double Value { get; set; }

        public string LevelName { get; set; }
    }
}

namespace Core.Contract.Common.Enums
{
    public enum ViewMode
    {
        Map,
        Location
    }

    public enum Edition
    {
        Standard
    }
}

namespace Core.Contract.Exceptions
{
    using Core.Contract.Common.Enums;

    /// <summary>
    /// An error of the program; IsUserError tells an error the user can put right (shown as is)
    /// from one of the program.
    /// </summary>
    public class CoreGenericException : Exception
    {
        public CoreGenericException(string message, Edition edition, Exception innerException, bool isUserError)
            : base(message, innerException)
        {
            Edition = edition;
            IsUserError = isUserError;
        }

        public Edition Edition { get; }

        public bool IsUserError { get; }
    }
}

namespace Core.Contract.Extensions.Helpers
{
    public class Pair<T1, T2>
    {
        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; }

        public T2 Second { get; }
    }
}

namespace Core.Contract.Spitfire
{
    /// <summary>
    /// The kinds of Spitfire data a map selection can be sent for.
    /// </summary>
    public enum SpitfireExtensions
    {
        RoadFeature,
        Destination,
        Origin,
        Stop
    }

    public class StopContract
    {
        public int StopId { get; set; }

        public string Code { get; set; }

        public int PTNetworkId { get; set; }

        public double XCoord { get; set; }

        public double YCoord { get; set; }
    }
}

namespace Core.Contract.Styles.Interfaces
{
    using Core.Contract.Sources;
    using ThinkGeo.Core;

    /// <summary>
    /// The drawing styles of sources and sectors.
    /// </summary>
    public interface IGeoStyleService
    {
        ZoomLevelSet GetZoomLevelSet(Sector.Sector sector);

        ZoomLevelSet GetZoomLevelSet(VectorSource vectorSource);
    }
}
