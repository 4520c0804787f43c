/*
 * Parses one ITN GML file into RoadLink objects held in the shared RoadImportResult, making three
 * passes over the same loaded document. The first pass creates links from RoadLink elements, with
 * their type, nature, vertices and directed nodes. The second copies road names and parent fids
 * from Road elements onto the links they list. The third builds route information from
 * roadInformationMember elements and turns its instructions into restrictions on the first
 * referenced link. Later passes find links by their '#'-stripped id, so they can only touch links
 * already stored in the result when they run.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Privora.IO.Contract.GMLRoad;
using Privora.IO.Core.Extensions;
using PointMap.Delegates;
using System.Collections.Generic;
using System.Threading;

namespace Privora.IO.Contract.ITN
{
    /// <summary>
    /// Specialises the ITN reader for RoadLink; all output goes into the inherited
    /// RoadImportResult.
    /// </summary>
    public class RoadReader : ITNReader<RoadLink>
    {
        public RoadReader(ProgressNotifier notifier, string path, string tempFolder) : base(notifier, path, tempFolder)
        {
        }

        protected override void ReadData(string filename, CancellationToken cancellationToken = default)
        {
            // The whole file is loaded into memory so the three passes below can scan it again.
            // Elements and attributes are matched by local name only, so any namespace prefix is
            // accepted.
            var xDocument = XDocument.Load(filename);
            foreach (var element in xDocument.Descendants().Where(r => r.Name.LocalName == "RoadLink").WithCancellation(cancellationToken))
            {
                var roadLink = new RoadLink();

                var fidAttr = element.Attributes().FirstOrDefault(a => a.Name.LocalName == "fid");

                if (fidAttr != null)
                {
                    // '#' is removed so this key matches the href values, which are stripped the
                    // same way in the later passes.
                    roadLink.RoadLinkId = fidAttr.Value.Replace("#", "");
                    // A RoadLink without a fid, or with a fid already in the result, is not added.
                    // Only the first link for an id is stored.
                    if (!RoadImportResult.Links.TryGetValue(roadLink.RoadLinkId, out var foundRoadLink))
                    {
                        RoadImportResult.Links.Add(roadLink.RoadLinkId, roadLink);
                    }
                }

                var roadTypeElement = element.Descendants().FirstOrDefault(a => a.Name.LocalName == "descriptiveTerm");

                if (roadTypeElement != null)
                {
                    // The descriptiveTerm text is cleaned and then parsed by exact, case-sensitive
                    // name. A term with no matching RoadTypes member makes Enum.Parse throw out of
                    // ReadData. Unknown instructions in the third pass are instead recorded and
                    // skipped.
                    var descriptiveTerm = ITNHelper.RemoveSpaceAndExtraCharacters(roadTypeElement.Value);

                    var roadType = (RoadTypes)Enum.Parse(
                        typeof(RoadTypes), descriptiveTerm);

                    roadLink.Type = roadType;
                    // Code keeps the numeric value of the same road type.
                    roadLink.Code = (int)roadType;
                }

                var linkDescriptionElement = element.Descendants().FirstOrDefault(a =>
                    a.Name.LocalName == "natureOfRoad");

                if (linkDescriptionElement != null)
                {
                    var descriptiveTerm = ITNHelper.RemoveSpaceAndExtraCharacters(linkDescriptionElement.Value);

                    // As with road type, natureOfRoad text must match a RoadNature name exactly,
                    // or the exception leaves ReadData.
                    var linkDescription = (RoadNature)Enum.Parse(typeof(RoadNature), descriptiveTerm);

                    roadLink.LinkDescription = linkDescription;
                }

                var coordinatesElement =
                    element.Descendants().FirstOrDefault(a => a.Name.LocalName == "coordinates");

                if (coordinatesElement != null)
                {
                    // Without a coordinates element, Vertices stays null.
                    roadLink.Vertices = ITNHelper.ExtractMultipleXY(coordinatesElement.Value);
                }

                // Always set, so every link read here has a non-null list, which may be empty.
                roadLink.DirectedNodes = new List<DirectedNode>();


                foreach (var directNodeElement in element.Descendants().Where(r => r.Name.LocalName == "directedNode").WithCancellation(cancellationToken))
                {
                    // Every attribute on the directedNode element and on its descendants is
                    // gathered into one flat sequence for ReadDirectedNode.
                    var path = directNodeElement.DescendantsAndSelf().Attributes().Select(att => att);

                    roadLink.DirectedNodes.Add(ReadDirectedNode(path, cancellationToken));
                }
            }

            // Second pass. A Road element lists its member links through networkMember hrefs, and
            // each member gets the road's name and fid.
            foreach (var element in xDocument.Descendants().Where(r =>
                r.Name.LocalName == "Road").WithCancellation(cancellationToken))
            {
                var roadName = element.Descendants().FirstOrDefault(a => a.Name.LocalName == "roadName");

                // A Road without a roadName is skipped entirely, so its members get no ParentFID
                // either.
                if (roadName != null)
                {
                    foreach (var networkMember in element.Descendants().Where(r => r.Name.LocalName == "networkMember").WithCancellation(cancellationToken))
                    {
                        var hrefAttr =
                            networkMember.Attributes().FirstOrDefault(a => a.Name.LocalName == "href");

                        if (hrefAttr != null)
                        {
                            var fid = hrefAttr.Value.Replace("#", "");

                            // An href to an id not in the result is ignored. If several Roads list
                            // the same link, the Road processed last sets its Name and ParentFID.
                            if (RoadImportResult.Links.TryGetValue(fid, out var roadLink) && roadLink != null)
                            {
                                // This is the Road element's own fid, not the link's, and it
                                // becomes the link's parent id.
                                var fidAttr = element.Attributes().FirstOrDefault(a => a.Name.LocalName == "fid");
                                roadLink.Name = roadName.Value;

                                if (fidAttr != null)
                                {
                                    roadLink.ParentFID = fidAttr.Value.Replace("#", "");
                                }
                            }
                        }
                    }
                }
            }

            // Third pass. Each RoadRouteInformation collects vehicle qualifiers, instructions and
            // directed links, and is applied to links only if at least one instruction was parsed.
            foreach (var element in xDocument.Descendants().Where(r => r.Name.LocalName == "roadInformationMember").WithCancellation(cancellationToken))
            {
                var roadRouteInformationElement = element.Descendants().FirstOrDefault(a =>
                    a.Name.LocalName == "RoadRouteInformation");

                if (roadRouteInformationElement != null)
                {
                    var roadRouteInformation = new RoadRouteInformation();

                    var fidAttr = roadRouteInformationElement.Attributes()
                        .FirstOrDefault(a => a.Name.LocalName == "fid");

                    if (fidAttr != null)
                    {
                        roadRouteInformation.FId = fidAttr.Value.Replace("#", "");
                    }

                    // type and use elements are read only when a vehicleQualifier element exists
                    // somewhere below. Otherwise VehicleQualifiers stays null and no vehicle types
                    // reach the restrictions.
                    if (roadRouteInformationElement.Descendants().FirstOrDefault(a => a.Name.LocalName == "vehicleQualifier") != null)
                    {
                        foreach (var type in roadRouteInformationElement.Descendants().Where(a => a.Name.LocalName == "type").WithCancellation(cancellationToken))
                        {
                            // The list is created lazily on the first type, so it stays null when
                            // no type or use elements exist.
                            roadRouteInformation.VehicleQualifiers = roadRouteInformation.VehicleQualifiers ?? new List<VehicleQualifier>();

                            // When a type element has no exceptFor attribute, the result is
                            // false with the cleaned element text as the description.
                            var (item1, item2) = GetTypeAndUse(type);
                            roadRouteInformation.VehicleQualifiers.Add(
                                new VehicleQualifierType(item2) { ExceptionFor = item1, });
                        }

                        foreach (var use in roadRouteInformationElement.Descendants().Where(a =>
                            a.Name.LocalName == "use").WithCancellation(cancellationToken))
                        {
                            roadRouteInformation.VehicleQualifiers = roadRouteInformation.VehicleQualifiers ?? new List<VehicleQualifier>();

                            // Same parsing as for type, but the result is wrapped as a use
                            // qualifier, which ApplyRoadInformationEnvironmentQualifiers does not
                            // copy onto restrictions.
                            var (item1, item2) = GetTypeAndUse(use);
                            roadRouteInformation.VehicleQualifiers.Add(
                                new VehicleQualifierUse(item2) { ExceptionFor = item1, });
                        }
                    }

                    foreach (var instruction in roadRouteInformationElement.Descendants().Where(a => a.Name.LocalName == "instruction").WithCancellation(cancellationToken))
                    {
                        // Created only when an instruction element exists, even one that then
                        // fails to match. This list being non-null is what later triggers the
                        // apply step.
                        roadRouteInformation.EnvironmentQualifiers = roadRouteInformation.EnvironmentQualifiers ?? new List<Instruction>();

                        var instructionValue = ITNHelper.RemoveSpaceAndExtraCharacters(instruction.Value);

                        // An unknown instruction is recorded in Exceptions with its raw text and
                        // reading goes on. IsDefined needs an exact, case-sensitive name, so the
                        // ignoreCase parse below only ever sees names that already match.
                        if (Enum.IsDefined(typeof(Instruction), instructionValue))
                        {
                            roadRouteInformation.EnvironmentQualifiers.Add((Instruction)Enum.Parse(
                                typeof(Instruction),
                                ITNHelper.RemoveSpaceAndExtraCharacters(instruction.Value), true));
                        }
                        else
                        {
                            RoadImportResult.Exceptions.Add(new RoadImporterException(instruction.Value, filename, "Instruction not found."));
                        }
                    }

                    // Directed links are appended in document order. The apply step relies on that
                    // order: index 0 is the link that gets restrictions and index 1 is the second
                    // link for arrive instructions.
                    foreach (var directedLink in roadRouteInformationElement.Descendants()
                        .Where(r => r.Name.LocalName == "directedLink").WithCancellation(cancellationToken))
                    {
                        var directedLinkResult = new DirectedLink();

                        var path = directedLink.DescendantsAndSelf().Attributes()
                            .Select(att => att).WithCancellation(cancellationToken);

                        // Attributes on the element and on its descendants are scanned. If several
                        // carry href or orientation, the last one seen wins.
                        foreach (var attribute in path)
                        {
                            if (attribute.Name.LocalName.Equals("href"))
                            {
                                directedLinkResult.LinkId = attribute.Value.Replace("#", "");
                            }
                            else if (attribute.Name.LocalName.Equals("orientation"))
                            {
                                // '+' maps to B and '-' maps to A. Any other value, or no
                                // orientation attribute, leaves Orientation at its default.
                                switch (attribute.Value)
                                {
                                    case "+":
                                        directedLinkResult.Orientation = Orientation.B;
                                        break;
                                    case "-":
                                        directedLinkResult.Orientation = Orientation.A;
                                        break;
                                }
                            }
                        }

                        roadRouteInformation.DirectedLinks = roadRouteInformation.DirectedLinks ?? new List<DirectedLink>();
                        roadRouteInformation.DirectedLinks.Add(directedLinkResult);
                    }

                    // Route information with no instructions, or only unrecognised ones that were
                    // never added, is dropped without affecting any link.
                    if (roadRouteInformation.EnvironmentQualifiers != null)
                    {
                        ApplyRoadInformationEnvironmentQualifiers(roadRouteInformation);
                    }
                }
            }
        }

        /// <summary>
        /// Turns each parsed instruction into a LinkRestriction on the RoadLink of the first
        /// directed link. It returns early when there are no directed links or the first id is not
        /// in the result.
        /// </summary>
        private void ApplyRoadInformationEnvironmentQualifiers(RoadRouteInformation roadRouteInformation)
        {
            if (roadRouteInformation.DirectedLinks == null || !roadRouteInformation.DirectedLinks.Any() || !RoadImportResult.Links.ContainsKey(roadRouteInformation.DirectedLinks[0].LinkId))
            {
                return;
            }

            var roadLink = RoadImportResult.Links[roadRouteInformation.DirectedLinks[0].LinkId];
            foreach (var instructions in roadRouteInformation.EnvironmentQualifiers)
            {
                // EffectedHead is always the first directed link's orientation, whatever the
                // instruction.
                var linkRestriction = new LinkRestriction {Instruction = instructions, EffectedHead = roadRouteInformation.DirectedLinks[0].Orientation};

                if (roadRouteInformation.VehicleQualifiers != null)
                {
                    // Only VehicleQualifierType entries whose description is not Unknown are
                    // copied, and their exceptFor flags are not carried over. Every restriction
                    // built from this route information gets the same set of types.
                    var vehicleQualifier = roadRouteInformation.VehicleQualifiers.OfType<VehicleQualifierType>().Where(v=>v.Description != VehicleQualifierTypes.Unknown).ToArray();

                    if (vehicleQualifier.Any())
                    {
                        foreach (var qtype in vehicleQualifier)
                        {
                            linkRestriction.VehicleQualifierTypes.Add(qtype.Description);
                        }
                    }
                }

                // Only turnLeft, turnRight, arriveLeft and arriveRight produce restrictions; any
                // other parsed instruction adds nothing here.
                switch (instructions)
                {
                    case Instruction.turnLeft:
                    case Instruction.turnRight:
                        // Turn restrictions set no SecondLinkId and reuse the first link's
                        // orientation as the second head, even when more directed links are
                        // present.
                        linkRestriction.SecondLinkEffectedHead = roadRouteInformation.DirectedLinks[0].Orientation;
                        roadLink.Restrictions.Add(linkRestriction);
                        break;
                    case Instruction.arriveLeft:
                    case Instruction.arriveRight:

                        // Arrive restrictions need exactly two directed links, and the second must
                        // be in the result. For example, three directed links, or a second id that
                        // was never read, add no restriction.
                        if (roadRouteInformation.DirectedLinks.Count == 2 && RoadImportResult.Links.ContainsKey(roadRouteInformation.DirectedLinks[1].LinkId))
                        {
                            linkRestriction.SecondLinkId = roadRouteInformation.DirectedLinks[1].LinkId;
                            linkRestriction.SecondLinkEffectedHead = roadRouteInformation.DirectedLinks[1].Orientation;
                            roadLink.Restrictions.Add(linkRestriction);
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Returns the exceptFor flag and the cleaned element text. Without an exceptFor attribute
        /// the flag is false. When several exist on the element or its descendants the last one
        /// wins, and bool.Parse throws on any value other than true or false (in any case) once '#'
        /// is removed.
        /// </summary>
        private static (bool, string) GetTypeAndUse(XElement element)
        {
            var type = ITNHelper.RemoveSpaceAndExtraCharacters(element.Value);
            (bool, string) exceptionForRes = (false, type);

            foreach (var attribute in element.DescendantsAndSelf().Attributes().Select(att => att)
                .Where(att => att.Name.LocalName.Equals("exceptFor")))
            {
                exceptionForRes = (bool.Parse(attribute.Value.Replace("#", "")), type);
            }

            return exceptionForRes;
        }
    }
}
