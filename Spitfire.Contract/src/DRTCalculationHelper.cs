/*
 * Works out journey times for routes that collect passengers inside a pickup area and take them to
 * one drop-off point. InitiateOriginToDropOffPoints pairs origins with the stops of routes whose
 * pickup area contains them. CalculateODTime adjusts road speeds for one route and runs a
 * shortest-path search from the origins to that route's drop-off point. It then passes the results
 * through UpdateResults for waiting time and pickup-area treatment. Speed changes are written into
 * the caller's feature objects, so ResetFeaturesSpeeds must restore them before the next route is
 * calculated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Privora.IO.Contract;
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Core.Extensions;
using PointMap.Geometry;
using DbGeometry = System.Data.Entity.Spatial.DbGeometry;

namespace Spitfire.Contract {
  [Serializable]
  public static class DRTCalculationHelper {
    /// <summary>
    /// Returns origin id mapped to stop id mapped to double.MaxValue, so any real time found later
    /// is smaller. An origin inside the area of a route with no StopId still gets an empty inner
    /// map. A stop reached through several routes is added once.
    /// </summary>
    public static Dictionary<int, Dictionary<int, double>> InitiateOriginToDropOffPoints (
      DRTRoute[] routes,
      List<PrivoraPoint> origins,
      CancellationToken cancellationToken = default) {
      var result = new Dictionary<int, Dictionary<int, double>>();

      routes.ForeachWithCancellation(drtRoute => {
        // The route's pickup polygon is parsed once per route, but each origin's WKT is parsed
        // again for every route.
        var routeArea = DbGeometry.FromText(drtRoute.PickupAreaLocationString);
        origins
          .Where(o => routeArea.Intersects(DbGeometry.FromText(o.LocationWKT)))
          .ForeachWithCancellation(origin => {
            if (!result.ContainsKey(origin.Id)) {
              result.Add(origin.Id, new Dictionary<int, double>());
            }

            if (drtRoute.StopId != null) {
              if (!result[origin.Id].ContainsKey((int)drtRoute.StopId)) {
                result[origin.Id].Add((int)drtRoute.StopId, double.MaxValue);
              }
            }
          }, cancellationToken);
      }, cancellationToken);

      return result;
    }

    public static Dictionary<int, float> CalculateODTime (
      PrivoraPoint[] origins,
      DRTRoute route,
      Dictionary<string, PrivoraFeature> features,
      PointMap.Delegates.ProgressNotifier notifier,
      CancellationToken cancellationToken = default) {
      var parameter = new RoadCalculationParams {
        AccessibilityType = AccessibilityType.RoadOnly,
        CalculationType = CalculationType.FastestPath,
        MaxNumberOfODPairsOnPathReport = 0
      };

      // The copy is shallow: the feature objects are shared with the caller, so UpdateFeature
      // changes the caller's speeds.
      parameter.Features = features.ToDictionary(x => x.Key, x => x.Value);
      MultipleDestinationDijkstra.RemoveExtraFeatures(parameter, cancellationToken);
      UpdateFeature(
        parameter.Features,
        route.RoadSpeeds.ToDictionary(r => r.Code, r => r),
        route.ProportionateSpeed,
        route.MaximumSpeed,
        cancellationToken);

      var dropOff = DbGeometry.FromText(route.DropOffPointLocationString);
      // DbGeometry.XCoordinate is null unless the drop-off text is a point, so .Value throws for
      // any other shape.
      var destination = new PrivoraPoint(dropOff.XCoordinate.Value, dropOff.YCoordinate.Value);

      var graph = MultipleDestinationDijkstra.MakeGraph(
        parameter,
        parameter.Features,
        origins.ToList(),
        new List<PrivoraPoint> { destination },
        notifier,
        false,
        0f,
        50f,
        cancellationToken);

      var result = MultipleDestinationDijkstra.MultiThreadCalc(
        graph,
        origins.ToList(),
        new List<PrivoraPoint> { destination },
        notifier,
        true,
        cancellationToken);

      var results = result.ToArray();
      // UpdateResults changes the MDResult objects in place, and the dictionary below reads those
      // same objects from result, so it includes the waiting time and any pickup-area treatment.
      UpdateResults(results, route, cancellationToken);
      // ToDictionary throws if two results share an OriginId.
      return result.ToDictionary(r => r.OriginId, r => r.TotalJourneyTime);
    }

    /// <summary>
    /// Restores all six car speed pairs from a saved table. A feature key that is missing from
    /// featuresSpeeds throws KeyNotFoundException.
    /// </summary>
    public static void ResetFeaturesSpeeds (
      Dictionary<string, PrivoraFeature> features,
      Dictionary<string, RoadTypeSpeed> featuresSpeeds, CancellationToken cancellationToken = default) {
      features.ForeachWithCancellation(feature => {
        feature.Value.CarSpeed = featuresSpeeds[feature.Key].CarSpeed;
        feature.Value.ReverseCarSpeed = featuresSpeeds[feature.Key].ReverseCarSpeed;
        feature.Value.Car2 = featuresSpeeds[feature.Key].Car2;
        feature.Value.RevCar2 = featuresSpeeds[feature.Key].RevCar2;
        feature.Value.Car3 = featuresSpeeds[feature.Key].Car3;
        feature.Value.RevCar3 = featuresSpeeds[feature.Key].RevCar3;
        feature.Value.Car4 = featuresSpeeds[feature.Key].Car4;
        feature.Value.RevCar4 = featuresSpeeds[feature.Key].RevCar4;
        feature.Value.Car5 = featuresSpeeds[feature.Key].Car5;
        feature.Value.RevCar5 = featuresSpeeds[feature.Key].RevCar5;
        feature.Value.Car6 = featuresSpeeds[feature.Key].Car6;
        feature.Value.RevCar6 = featuresSpeeds[feature.Key].RevCar6;
      }, cancellationToken);
    }

    private static void UpdateFeature (
      Dictionary<string, PrivoraFeature> features,
      IDictionary<int, RoadSpeed> speeds,
      double proportionateSpeed,
      double maximumSpeed,
      CancellationToken cancellationToken = default) {
      // With no configured road speeds, every feature is scaled by a percentage, so a
      // proportionateSpeed of 80 turns 50 into 40. Otherwise only features whose Code matches are
      // overridden, and the rest keep their speed unscaled.
      if (!speeds.Any()) {
        foreach (var feature in features) {
          cancellationToken.ThrowIfCancellationRequested();
          feature.Value.CarSpeed *= proportionateSpeed / 100.0;
          feature.Value.ReverseCarSpeed *= proportionateSpeed / 100.0;
        }
      }
      else {
        // update speeds for with configured road speeds
        foreach (var feature in features.Where(feature => speeds.ContainsKey(feature.Value.Code))) {
          cancellationToken.ThrowIfCancellationRequested();
          feature.Value.CarSpeed = speeds[feature.Value.Code].Speed;
          feature.Value.ReverseCarSpeed = speeds[feature.Value.Code].ReverseSpeed;
        }
      }

      // hard cap speeds
      if (maximumSpeed > 0) {
        foreach (var feature in features) {
          cancellationToken.ThrowIfCancellationRequested();
          feature.Value.CarSpeed = feature.Value.CarSpeed > maximumSpeed ? maximumSpeed : feature.Value.CarSpeed;
          feature.Value.ReverseCarSpeed = feature.Value.ReverseCarSpeed > maximumSpeed
            ? maximumSpeed
            : feature.Value.ReverseCarSpeed;
        }
      }
    }

    public static void UpdateResults (MDResult[] results, DRTRoute route, CancellationToken cancellationToken = default) {
      if (!results.Any()) {
        return;
      }

      foreach (var r in results) {
        cancellationToken.ThrowIfCancellationRequested();
        // Each pickup adds the wait time multiplied by 60, so WaitTime 5 with 2 pickups adds 600.
        // On a float.MaxValue result this addition is lost to rounding, so unreachable origins
        // keep that marker.
        r.TotalJourneyTime += (float)(route.WaitTime * 60d * route.NumberOfPickUps);
      }

      if (route.TreatAllPickupAreaStatus != DRTRouteTreatAllStatus.Disabled) {
        var final = 0d;

        // get results with valid journey times
        var validResults = results.Where(r => r.TotalJourneyTime != float.MaxValue);
        if (validResults.Any()) {
          switch (route.TreatAllPickupAreaStatus) {
            case DRTRouteTreatAllStatus.BestDropOffTime:
              // Results of 100, 200 and 300 collapse to 100 here, 300 for the highest and 200 for
              // the average.
              final = validResults.Min(r => r.TotalJourneyTime);
              break;
            case DRTRouteTreatAllStatus.HighestDropOffTime:
              final = validResults.Max(r => r.TotalJourneyTime);
              break;
            case DRTRouteTreatAllStatus.AverageDropOffTime:
              final = validResults.Average(r => r.TotalJourneyTime);
              break;
          }
        }

        // set all results' journey times to result computed
        foreach (var r in validResults) {
          cancellationToken.ThrowIfCancellationRequested();
          r.TotalJourneyTime = (float)final;
        }
      }
    }
  }
}
