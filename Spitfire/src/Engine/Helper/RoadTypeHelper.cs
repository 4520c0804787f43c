/*
 * DefaultSpeeds builds the speed table fresh on each call, writing speeds in km/h and converting
 * them to m/s by dividing by 3.6. It then copies the converted car speed into the Car2 to Car6
 * fields and their reverse counterparts. SetDefaultSpeeds builds that table and overwrites the
 * speed fields of each feature it is given, matching each feature by its Code.
 */
using Spitfire.Contract;
using System.Collections.Generic;
using System.Linq;

namespace Spitfire.Engine.Helper
{
    /// <summary>
    /// Default per-road-type speeds, keyed by privora feature code, for car, walk and cycle in both
    /// directions.
    /// </summary>
    public static class RoadTypeHelper
    {
        /// <summary>
        /// Each call returns new objects, so a caller that changes them does not affect later
        /// calls. A zero speed stays zero after conversion; code 3000, for example, keeps car 100
        /// km/h (about 27.8 m/s) but no walk or cycle speed.
        /// </summary>
        public static Dictionary<int, PrivoraFeature> DefaultSpeeds()
        {
            var roadTypeSpeed = new Dictionary<int, PrivoraFeature>
            {
                {3000, new PrivoraFeature { Code = 3000, CarSpeed = 100, ReverseCarSpeed = 100, WalkSpeed = 0, ReverseWalkSpeed = 0, CycleSpeed = 0, ReverseCycleSpeed = 0 }},
                {3001, new PrivoraFeature { Code = 3001, CarSpeed = 75, ReverseCarSpeed = 75, WalkSpeed = 4.8, ReverseWalkSpeed = 4.8, CycleSpeed = 16, ReverseCycleSpeed = 16 }},
                {3002, new PrivoraFeature { Code = 3002, CarSpeed = 65, ReverseCarSpeed = 65, WalkSpeed = 4.8, ReverseWalkSpeed = 4.8, CycleSpeed = 16, ReverseCycleSpeed = 16 }},
                {3004, new PrivoraFeature { Code = 3004, CarSpeed = 60, ReverseCarSpeed = 60, WalkSpeed = 4.8, ReverseWalkSpeed = 4.8, CycleSpeed = 16, ReverseCycleSpeed = 16 }},
                {3006, new PrivoraFeature { Code = 3006, CarSpeed = 30, ReverseCarSpeed = 30, WalkSpeed = 4.8, ReverseWalkSpeed = 4.8, CycleSpeed = 16, ReverseCycleSpeed = 16 }},
                {3007, new PrivoraFeature { Code = 3007, CarSpeed = 35, ReverseCarSpeed = 35, WalkSpeed = 4.8, ReverseWalkSpeed = 4.8, CycleSpeed = 16, ReverseCycleSpeed = 16 }},
                {3008, new PrivoraFeature { Code = 3008, CarSpeed = 30, ReverseCarSpeed = 30, WalkSpeed = 4.8, ReverseWalkSpeed = 4.8, CycleSpeed = 16, ReverseCycleSpeed = 16 }},
                {3009, new PrivoraFeature { Code = 3009, CarSpeed = 0, ReverseCarSpeed = 0, WalkSpeed = 4.8, ReverseWalkSpeed = 4.8, CycleSpeed = 4.8, ReverseCycleSpeed = 4.8 }},
                {3010, new PrivoraFeature { Code = 3010, CarSpeed = 0, ReverseCarSpeed = 0, WalkSpeed = 4.8, ReverseWalkSpeed = 4.8, CycleSpeed = 4.8, ReverseCycleSpeed = 4.8 }},
                {3011, new PrivoraFeature { Code = 3011, CarSpeed = 0, ReverseCarSpeed = 0, WalkSpeed = 4.8, ReverseWalkSpeed = 4.8, CycleSpeed = 16, ReverseCycleSpeed = 16 }},
                {3502, new PrivoraFeature { Code = 3502, CarSpeed = 0, ReverseCarSpeed = 0, WalkSpeed = 4.8, ReverseWalkSpeed = 4.8, CycleSpeed = 16, ReverseCycleSpeed = 16 }},
                {3503, new PrivoraFeature { Code = 3503, CarSpeed = 80, ReverseCarSpeed = 80, WalkSpeed = 4.8, ReverseWalkSpeed = 4.8, CycleSpeed = 16, ReverseCycleSpeed = 16 }},
                {3504, new PrivoraFeature { Code = 3504, CarSpeed = 0, ReverseCarSpeed = 0, WalkSpeed = 4.8, ReverseWalkSpeed = 4.8, CycleSpeed = 16, ReverseCycleSpeed = 16 }},
                {3505, new PrivoraFeature { Code = 3505, CarSpeed = 0, ReverseCarSpeed = 0, WalkSpeed = 0, ReverseWalkSpeed = 0, CycleSpeed = 16, ReverseCycleSpeed = 16 }},
                {3507, new PrivoraFeature { Code = 3507, CarSpeed = 0, ReverseCarSpeed = 0, WalkSpeed = 4.8, ReverseWalkSpeed = 4.8, CycleSpeed = 4.8, ReverseCycleSpeed = 4.8 }},
                {3510, new PrivoraFeature { Code = 3510, CarSpeed = 30, ReverseCarSpeed = 30, WalkSpeed = 4.8, ReverseWalkSpeed = 4.8, CycleSpeed = 16, ReverseCycleSpeed = 16 }},
                {3511, new PrivoraFeature { Code = 3511, CarSpeed = 0, ReverseCarSpeed = 0, WalkSpeed = 0, ReverseWalkSpeed = 0, CycleSpeed = 0, ReverseCycleSpeed = 0 }},
                {4001, new PrivoraFeature { Code = 4001, CarSpeed = 75, ReverseCarSpeed = 75, WalkSpeed = 4.8, ReverseWalkSpeed = 4.8, CycleSpeed = 16, ReverseCycleSpeed = 16 }}
            };

            // Updating rts.Value in place compiles only because PrivoraFeature is a class, so the
            // divisions land on the objects stored in the dictionary.
            foreach (var rts in roadTypeSpeed)
            {
                // Dividing by 3.6 converts km/h to m/s: walking at 4.8 km/h becomes about 1.33
                // m/s.
                rts.Value.CarSpeed /= 3.6; 
                rts.Value.ReverseCarSpeed /= 3.6;
                rts.Value.CycleSpeed /= 3.6;
                rts.Value.ReverseCycleSpeed /= 3.6;
                rts.Value.WalkSpeed /= 3.6;
                rts.Value.ReverseWalkSpeed /= 3.6;
                // These copies come after the division so Car2 to Car6 hold m/s values; copying
                // first would leave them in km/h.
                rts.Value.Car2 = rts.Value.CarSpeed;
                rts.Value.RevCar2 = rts.Value.ReverseCarSpeed;
                rts.Value.Car3 = rts.Value.CarSpeed;
                rts.Value.RevCar3 = rts.Value.ReverseCarSpeed;
                rts.Value.Car4 = rts.Value.CarSpeed;
                rts.Value.RevCar4 = rts.Value.ReverseCarSpeed;
                rts.Value.Car5 = rts.Value.CarSpeed;
                rts.Value.RevCar5 = rts.Value.ReverseCarSpeed;
                rts.Value.Car6 = rts.Value.CarSpeed;
                rts.Value.RevCar6 = rts.Value.ReverseCarSpeed;
            }
            return roadTypeSpeed;
        }

        /// <summary>
        /// Null or empty input is left unchanged. Only the speed fields are overwritten; the string
        /// keys of the dictionary are not used. A feature whose Code is not in the table throws
        /// KeyNotFoundException, and features processed before it keep their new values.
        /// </summary>
        public static void SetDefaultSpeeds(Dictionary<string, PrivoraFeature> features)
        {
            var defaultSpeeds = DefaultSpeeds();

            if (features != null && features.Any())
            {
                foreach (var feature in features)
                {
                    // Each field is looked up again by Code; every feature with the same Code ends
                    // up with identical speeds in all fourteen speed fields.
                    feature.Value.CarSpeed = defaultSpeeds[feature.Value.Code].CarSpeed;
                    feature.Value.ReverseCarSpeed = defaultSpeeds[feature.Value.Code].ReverseCarSpeed;
                    feature.Value.Car2 = defaultSpeeds[feature.Value.Code].Car2;
                    feature.Value.RevCar2 = defaultSpeeds[feature.Value.Code].RevCar2;
                    feature.Value.Car3 = defaultSpeeds[feature.Value.Code].Car3;
                    feature.Value.RevCar3 = defaultSpeeds[feature.Value.Code].RevCar3;
                    feature.Value.Car4 = defaultSpeeds[feature.Value.Code].Car4;
                    feature.Value.RevCar4 = defaultSpeeds[feature.Value.Code].RevCar4;
                    feature.Value.Car5 = defaultSpeeds[feature.Value.Code].Car5;
                    feature.Value.RevCar5 = defaultSpeeds[feature.Value.Code].RevCar5;
                    feature.Value.Car6 = defaultSpeeds[feature.Value.Code].Car6;
                    feature.Value.RevCar6 = defaultSpeeds[feature.Value.Code].RevCar6;
                    feature.Value.CycleSpeed = defaultSpeeds[feature.Value.Code].CycleSpeed;
                    feature.Value.ReverseCycleSpeed = defaultSpeeds[feature.Value.Code].ReverseCycleSpeed;
                    feature.Value.WalkSpeed = defaultSpeeds[feature.Value.Code].WalkSpeed;
                    feature.Value.ReverseWalkSpeed = defaultSpeeds[feature.Value.Code].ReverseWalkSpeed;
                }
            }
        }

    }
}
