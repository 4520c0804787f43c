/*
 * Turns parsed OS Highways GML data into the GMLRoad model: it reads coordinate strings into
 * points, cuts a link's vertex list into sub-links at given points, puts those sub-links in order
 * along the link, and turns turn-restriction records into LinkRestriction entries. The splitting
 * methods share state through link.SubLinks. The first split cuts Vertices, and each later split
 * cuts whichever sub-link holds the point inside it. Each split appends its two halves at the end
 * of the list, so SortSubLinks must run afterwards to restore the order along the link.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Privora.IO.Contract.GMLRoad;
using Privora.IO.Contract.ITN;
using PointMap.Geometry;
using Direction = Privora.IO.Contract.GMLRoad.Direction;
using Instruction = Privora.IO.Contract.GMLRoad.Instruction;

namespace Privora.IO.Contract.OSHighways
{
    public static class OSHighwaysHelper
    {
        /// <summary>
        /// Splits the text on single spaces and reads srcDimension tokens per point with invariant
        /// culture, so "1 2 3 4" with dimension 2 gives (1,2) and (3,4). Any dimension other than 2
        /// or 3 leaves point null and yields an empty list. A token count that is not a multiple of
        /// the dimension makes the last read index past the array and throw.
        /// </summary>
        public static List<PrivoraPoint> ExtractLineStringXy(string lineString, int srcDimension)
        {
            var points = lineString.Split(' ');
            var pointList = new List<PrivoraPoint>();
            for (var i = 0; i < points.Length; i += srcDimension)
            {
                PrivoraPoint point = null;
                if (srcDimension == 2)
                    point = new PrivoraPoint(Convert.ToDouble(points[i], CultureInfo.InvariantCulture), Convert.ToDouble(points[i + 1], CultureInfo.InvariantCulture));
                if (srcDimension == 3)
                    point = new PrivoraPoint(Convert.ToDouble(points[i], CultureInfo.InvariantCulture), Convert.ToDouble(points[i + 1], CultureInfo.InvariantCulture),
                        Convert.ToDouble(points[i + 2], CultureInfo.InvariantCulture));

                if (point != null)
                    pointList.Add(point);
            }

            return pointList;
        }

        /// <summary>
        /// The point must equal a vertex exactly. On the first split, a point that matches no
        /// vertex throws, and a point on the first or last vertex adds nothing because one half
        /// would be a lone point.
        /// </summary>
        public static void SplitIntoSubLinks(this GMLRoad.RoadLink link, PrivoraPoint intersectPoint)
        {
            if (link.SubLinks.Count == 0)
            {
                var (leftVertices, rightVertices) = SplitVertices(link.Vertices, intersectPoint, out var intersectionIndex);
                if(intersectionIndex == -1) throw new ArgumentException("Connection node not located over link. Cannot split link.");
                if(intersectionIndex == 0 || intersectionIndex == link.Vertices.Count-1) return;
                link.SubLinks.Add(leftVertices);
                link.SubLinks.Add(rightVertices);
            }
            else
            {
                // Replaces the first sub-link that holds the point inside it with its two halves.
                // The break is needed because the list is changed inside the foreach. If no
                // sub-link holds the point inside it, nothing changes.
                foreach (var subLink in link.SubLinks)
                {
                    var (leftVertices, rightVertices) = SplitVertices(subLink, intersectPoint, out var intersectionIndex);
                    if (intersectionIndex != -1 && intersectionIndex != 0 && intersectionIndex != subLink.Count-1)
                    {
                        link.SubLinks.Remove(subLink);
                        link.SubLinks.Add(leftVertices);
                        link.SubLinks.Add(rightVertices);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Math.Abs(diff) &lt; double.Epsilon holds only when the difference is zero, so a match
        /// needs equal X and Y. The matching vertex goes into both halves. For A,B,C split at B,
        /// left is A,B, right is B,C and the index is 1.
        /// </summary>
        private static (List<PrivoraPoint>, List<PrivoraPoint>) SplitVertices(List<PrivoraPoint> mainVertices, PrivoraPoint intersectPoint, out int intersectionIndex)
        {
            var leftVertices = new List<PrivoraPoint>(mainVertices.Count);
            var rightVertices = new List<PrivoraPoint>(mainVertices.Count);
            intersectionIndex = -1;
            for (var i = 0; i < mainVertices.Count; i++)
            {
                var point = mainVertices[i];
                if (Math.Abs(point.XCoord - intersectPoint.XCoord) < double.Epsilon &&
                    Math.Abs(point.YCoord - intersectPoint.YCoord) < double.Epsilon)
                {
                    intersectionIndex = i;
                    rightVertices.Add(point);
                    leftVertices.Add(point);
                }
                else if (intersectionIndex == -1)
                {
                    leftVertices.Add(point);
                }
                else
                {
                    rightVertices.Add(point);
                }
            }
            return (leftVertices, rightVertices);
        }

        /// <summary>
        /// Chains the sub-links from the link's first vertex. Each step takes the sub-link whose
        /// first point equals the previous one's last point. The halves share the same point object
        /// at each cut, so they join. Single throws if no sub-link, or more than one, starts at
        /// that point.
        /// </summary>
        public static void SortSubLinks(this GMLRoad.RoadLink link)
        {
            if (link.SubLinks.Count == 0) return;
            
            var startNode = link.Vertices.First();
            var sortedSubLinks = new List<PrivoraPoint>[link.SubLinks.Count];
            var startEndNodes = link.SubLinks.Select(s => new {Index = link.SubLinks.IndexOf(s), FirstNode = s.First(), LastNode = s.Last()}).ToArray();
            for (var i = 0; i < sortedSubLinks.Length; i++)
            {
                var startEndNode = startEndNodes.Single(s => s.FirstNode == startNode);
                sortedSubLinks[i] = link.SubLinks[startEndNode.Index];
                startNode = startEndNode.LastNode;
            }

            link.SubLinks = sortedSubLinks.ToList();
        }

        /// <summary>
        /// The first network ref's direction maps "in direction" to head B and "in opposite
        /// direction" to head A. Enum.Parse throws on a title that is not a Direction name.
        /// </summary>
        public static void ApplyRestriction(this GMLRoad.RoadLink roadLink, GML.TurnRestriction.TurnRestriction turnRestriction)
        {
            var directedLink = new DirectedLink();
            switch ((Direction)Enum.Parse(typeof(Direction), ITNHelper.RemoveSpaceAndExtraCharacters(turnRestriction.NetworkRefs[0].LinkReference.applicableDirection.title)))
            {
                case Direction.indirection:
                    directedLink.Orientation = Orientation.B;
                    break;
                case Direction.inoppositedirection:
                    directedLink.Orientation = Orientation.A;
                    break;
            }

            var turnRestriction1 = ITNHelper.RemoveSpaceAndExtraCharacters(turnRestriction.restriction.Value);
            // IsDefined matches case exactly, so text that fails this returns without adding a
            // restriction, even though the Parse below ignores case.
            if (!Enum.IsDefined(typeof(Instruction), turnRestriction1)) return;
            var instruction = (Instruction)Enum.Parse(typeof(Instruction), turnRestriction1, true);
            switch (instruction)
            {
                case Instruction.prohibited:
                case Instruction.compulsory:
                    roadLink.Restrictions.Add(new LinkRestriction
                    {
                        Instruction = instruction,
                        EffectedHead = directedLink.Orientation
                    });
                    break;
                case Instruction.onlyleft:
                case Instruction.onlyright:
                    // Only-left and only-right restrictions are recorded only when a second link
                    // is named. Any other instruction adds nothing.
                    if (turnRestriction.NetworkRefs.Length > 1)
                    {
                        // The second link id is the href with '#' removed. Its direction maps the
                        // other way round: "in direction" gives head A.
                        var secondLinkId = turnRestriction.NetworkRefs[1].LinkReference.element.href.Replace("#", "");
                        var secondDirectedLink = new DirectedLink();
                        switch ((Direction)Enum.Parse(typeof(Direction), ITNHelper.RemoveSpaceAndExtraCharacters(turnRestriction.NetworkRefs[1].LinkReference.applicableDirection.title)))
                        {
                            case Direction.indirection:
                                secondDirectedLink.Orientation = Orientation.A;
                                break;
                            case Direction.inoppositedirection:
                                secondDirectedLink.Orientation = Orientation.B;
                                break;
                        }

                        roadLink.Restrictions.Add(new LinkRestriction
                        {
                            Instruction = instruction,
                            EffectedHead = directedLink.Orientation,
                            SecondLinkId = secondLinkId,
                            SecondLinkEffectedHead = secondDirectedLink.Orientation
                        });
                    }

                    break;
            }
        }
    }
}
