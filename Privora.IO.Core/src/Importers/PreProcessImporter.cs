/*
 * Reads a pre-processing XML file into a PreProcess object and turns each of its steps into a
 * Command, choosing the command class and the parser for the step's comma-separated Value from the
 * step type. Helper parsers split the value on commas without trimming, so surrounding spaces stay
 * in the parts. A value with fewer parts than a parser indexes throws IndexOutOfRangeException.
 * The resulting list keeps the steps' order, and each command carries its step's type. That type
 * is the only thing telling apart step types that share a parser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using Privora.IO.Contract;
using Privora.IO.Contract.Model;

namespace Privora.IO.Core.Importers
{
    public class PreProcessImporter
    {
        private readonly string _path;

        public PreProcessImporter(string path)
        {
            _path = path;
        }

        public List<Command> Import()
        {
            var serializer = new XmlSerializer(typeof(PreProcess));

            // The whole file is deserialized at once; XmlSerializer throws
            // InvalidOperationException if the XML does not match PreProcess.
            var preProcess = (PreProcess)serializer.Deserialize(new StreamReader(_path));

            return StepToCommand(preProcess.Steps);
        }

        private List<Command> StepToCommand(IEnumerable<Step> steps)
        {
            var commands = new List<Command>();

            foreach (var step in steps)
            {
                Command command = null;

                // Step types that share a case produce identical command objects and are told
                // apart only by the Type set below.
                switch (step.Type)
                {
                    case PreProcessCommadType.CreationTime:
                    case PreProcessCommadType.LastModification:
                        command = AddNotes(step.Value, false);
                        break;
                    case PreProcessCommadType.AdminArea:
                        command = AddNotes(step.Value);
                        break;

                    case PreProcessCommadType.AddExceptions:
                        command = new AddExceptionsCommand(step.Value);
                        break;
                    case PreProcessCommadType.AddExceptionsToSpecifiedServices:
                        command = new AddExceptionsToSpecifiedServices(step.Value);
                        break;

                    // DropJourney, DropLocationChanges and RemoveAllBeforeFirstDepStop carry no
                    // parsed data and yield a bare Command that holds only the type.
                    case PreProcessCommadType.DropJourney:
                        command = new Command();
                        break;

                    case PreProcessCommadType.DropRoutes:
                    case PreProcessCommadType.DropByAgency:
                    case PreProcessCommadType.DropOperator:
                    case PreProcessCommadType.DropByJourneyLength:
                        command = DropByIds(step.Value);
                        break;

                    case PreProcessCommadType.DropByServiceIdAndOperator:
                        command = DropById(step.Value);
                        break;

                    case PreProcessCommadType.DropLocationChanges:
                        command = new Command();
                        break;

                    case PreProcessCommadType.RemoveAllBeforeFirstDepStop:
                        command = new Command();
                        break;

                    case PreProcessCommadType.ReplaceJourneyEndDateByServiceId:
                    case PreProcessCommadType.ReplaceVehicleTypeByRouteNumber:
                    case PreProcessCommadType.ReplaceIsPopularByServiceId:
                    case PreProcessCommadType.ReplaceByCCMemberByServiceId:
                    case PreProcessCommadType.ReplaceAdminAreaByOperator:
                    case PreProcessCommadType.ReplaceJourneyIdByServiceId:
                        command = ReplaceById(step.Value);
                        break;

                    case PreProcessCommadType.ReplaceSchemeCodeByServiceIdAndOperator:
                        command = ReplaceByPairId(step.Value);
                        break;

                    case PreProcessCommadType.ReplaceJourneyEndDateByOperator:
                        command = ReplaceJourneyEndDateByOperator(step.Value);
                        break;

                    case PreProcessCommadType.ReplaceJourneyEndDateByOperatorAndServiceId:
                    case PreProcessCommadType.ReplaceJourneyEndDateByOperatorAndServiceIdWithinPeriod:
                        command = ReplaceJourneyEndDateByOperatorAndServiceId(step.Value);
                        break;

                    // ReplaceSchemaRevisionDate, like any type not listed in this switch, leaves
                    // command null, so no command is added for it.
                    case PreProcessCommadType.ReplaceSchemaRevisionDate:
                        break;
                }

                if (command != null)
                {
                    // Type is stamped here rather than in each helper, which keeps the helpers
                    // independent of the step type.
                    command.Type = step.Type;
                    commands.Add(command);
                }
            }
            return commands;
        }

        /// <summary>
        /// With ignoreId true, "Area,North,East" gives Id "All Journeys" and note ("Area",
        /// "North,East"). With ignoreId false, "J1,Key,a,b" gives Id "J1" and note ("Key", "a,b").
        /// The remaining parts are rejoined with commas, so commas inside the note survive. When no
        /// parts remain after the key, the note is an empty string.
        /// </summary>
        private static AddNoteCommand AddNotes(string value, bool ignoreId = true)
        {
            var values = value.Split(',');
            var notes = ignoreId ? string.Join(",", values.Skip(1).ToList()) : string.Join(",", values.Skip(2).ToList());
            return !ignoreId
                ? new AddNoteCommand
                {
                    Id = values[0],
                    Note = new KeyValuePair<string, string>(values[1], notes)
                }
                : new AddNoteCommand
                {
                    Id = "All Journeys",
                    Note = new KeyValuePair<string, string>(values[0], notes)
                };
        }

        /// <summary>
        /// Keeps every comma-separated part as an id, so "R1,R2" gives ["R1", "R2"]; an empty value
        /// gives a single empty id.
        /// </summary>
        private DropCommand<List<string>> DropByIds(string ids)
        {
            var values = ids.Split(',');

            return new DropCommand<List<string>>
            {
                Ids = new List<string>(values)
            };
        }

        /// <summary>
        /// Uses only the first two parts as a pair, so "S1,OP" gives (S1, OP). Further parts are
        /// ignored, and fewer than two throw.
        /// </summary>
        private static DropCommand<KeyValuePair<string, string>> DropById(string id)
        {
            var values = id.Split(',');
            return new DropCommand<KeyValuePair<string, string>>
            {
                Ids = new KeyValuePair<string, string>(values[0], values[1])
            };
        }

        /// <summary>
        /// Lookup maps the first part to the second, so "S1,Yes" maps S1 to Yes; any extra parts
        /// are ignored.
        /// </summary>
        private ReplaceCommand<string> ReplaceById(string value)
        {
            var values = value.Split(',');

            return new ReplaceCommand<string>
            {
                Lookup = new KeyValuePair<string, string>(values[0], values[1])
            };
        }

        /// <param name="value">value as string array in form serviceId,operator,newValue.</param>
        private static ReplaceCommand<KeyValuePair<string, string>> ReplaceByPairId(string value)
        {
            // For example, "S1,OP,X" gives a lookup from the pair (S1, OP) to X; a fourth part
            // would be ignored.
            var values = value.Split(',');

            return new ReplaceCommand<KeyValuePair<string, string>>
            {
                Lookup = new KeyValuePair<KeyValuePair<string, string>, string>(new KeyValuePair<string, string>(values[0], values[1]), values[2])
            };
        }

        private static ReplaceCommand<Tuple<string, DateTime, DateTime>> ReplaceJourneyEndDateByOperator(string value)
        {
            // Expects an operator, two dates and a new value, four parts in all. Parts 1 and 2 go
            // through the ToDateTime extension, whose parsing rules decide which date strings are
            // accepted.
            var values = value.Split(',');

            return new ReplaceCommand<Tuple<string, DateTime, DateTime>>
            {
                Lookup = new KeyValuePair<Tuple<string, DateTime, DateTime>, string>(
                                                                              new Tuple<string, DateTime, DateTime>(values[0],
                                                                                                                    values[1].ToDateTime(),
                                                                                                                    values[2].ToDateTime()),
                                                                              values[3]
                                                                             )
            };
        }

        /// <summary>
        /// Same shape as the operator-only form, with a service id after the operator, five parts
        /// in all. Both the plain and WithinPeriod step types use it and differ only by Type.
        /// </summary>
        private static ReplaceCommand<Tuple<string, string, DateTime, DateTime>> ReplaceJourneyEndDateByOperatorAndServiceId(string value)
        {
            var values = value.Split(',');

            return new ReplaceCommand<Tuple<string, string, DateTime, DateTime>>
            {
                Lookup = new KeyValuePair<Tuple<string, string, DateTime, DateTime>, string>(
                                                                                     new Tuple<string, string, DateTime, DateTime>(values[0], values[1],
                                                                                                                                   values[2].ToDateTime(),
                                                                                                                                   values[3].ToDateTime()),
                                                                                     values[4])
            };
        }
    }
}
