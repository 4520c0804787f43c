/*
 * Holds one parsed CIF timetable network and the steps that normalise, check and write it out
 * again. Each journey is a QS header with its stops and exception lines, and the other record
 * types sit in their own lists. CreateLineWithNoCheck and CreateLine turn raw lines into typed
 * records, and Append merges another network into this one. CleanUp then runs a fixed pipeline:
 * preprocess commands, default vehicle types, optional merging, stop fixes, pruning of QY/QD
 * records and exceptions, and precedence rules. Many of these steps replace Journeys, QYLines or
 * QDLines with a new filtered list, while the checks collect report objects or add entries to the
 * shared Exceptions list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract.Exceptions;
using Privora.IO.Contract.Helper;
using PointMap;
using PointMap.Geometry;

namespace Privora.IO.Contract
{
	[Serializable]
	public class PTNetwork
	{
		public ATCOLine ATCOLine { get; set; }
	    /// <summary>
	    /// Several cleanup steps reassign this property to a new list, so a reference to the old
	    /// list taken earlier does not see later removals.
	    /// </summary>
	    public List<QsVehicleJourney> Journeys { get; set; }
		
        /// <summary>
        /// Not created by the constructor and not copied by Append, so it stays null until
        /// something assigns it.
        /// </summary>
        public List<MasterRoute> MasterRoutes { get; set; }
		
		private List<QSLine> _passedJourneysHeader;
		/// <summary>
		/// Built on first read and then cached, so journeys added, removed or re-dated after that
		/// first read are not reflected; it reads DateTime.Now at that moment.
		/// </summary>
		public List<QSLine> PassedJourneysHeader
		{
			get
			{
				if (_passedJourneysHeader == null)
				{
					_passedJourneysHeader = new List<QSLine>();
					// Keeps journeys whose end date is before now, then one header per operator,
					// route number and period combination; the first journey of each group
					// supplies the header.
					foreach (var c in Journeys.Where(j => DateTime.Now > j.Header.EndDateOfOperation).GroupBy(qs => new {qs.Header.Operator,qs.Header.RouteNumberId,qs.Header.StartDateOfOperation,qs.Header.EndDateOfOperation }).Select(qs => qs.First()))
					{
						_passedJourneysHeader.Add(c.Header);
					}
				}

				return _passedJourneysHeader;
			}
		}

		public List<QLGroup> QLGroups { get; set; }
		public List<QVLine> QVLines { get; set; }
	    public List<QDLine> QDLines { get; set; }
		public List<QYLine> QYLines { get; set; }
		public List<QXLine> QXLines { get; set; }
		public List<QPLine> QPLines { get; set; }
		public List<QGLine> QGLines { get; set; }
		public List<QJLine> QJLines { get; set; }
		public List<QWLine> QWLines { get; set; }
		public List<QCLine> QCLines { get; set; }
		public List<ZSLine> ZSLines { get; set; }
		public List<ZTLine> ZTLines { get; set; }
		public List<BaseLine> UnknownLines { get; set; }

		/// <summary>
		/// Run in list order by CommandHelper near the start of CleanUp, after U-direction QD lines
		/// are removed and before any other cleanup step.
		/// </summary>
		public List<Command> PreprocessCommands { get; set; }

		/// <summary>
		/// Shared collector for problems found by CreateLine, ReportLengthProblems,
		/// CalculateHighSpeedForJourneys and ReportIncompleteQsProblems; it is never cleared here.
		/// </summary>
		public List<CifImportException> Exceptions { get; set; }					

		/// <summary>
		/// Static, so constructing any PTNetwork sets it for every instance; CreateLineWithNoCheck
		/// reads it to choose the ZN record class.
		/// </summary>
		public static bool IsNx { get; set; }

		/// <summary>
		/// Every list except MasterRoutes starts empty rather than null, which lets the cleanup and
		/// report methods enumerate them without null checks.
		/// </summary>
		public PTNetwork(bool isNx = false)
		{
			IsNx = isNx;
			QLGroups = new List<QLGroup>();
			QVLines = new List<QVLine>();
			QDLines = new List<QDLine>();
			QYLines = new List<QYLine>();
			QXLines = new List<QXLine>();
			QPLines = new List<QPLine>();
			QGLines = new List<QGLine>();
			QJLines = new List<QJLine>();
			QWLines = new List<QWLine>();
			QCLines = new List<QCLine>();
			ZSLines = new List<ZSLine>();
			ZTLines = new List<ZTLine>();
			UnknownLines = new List<BaseLine>();
			Journeys = new List<QsVehicleJourney>();
			PreprocessCommands = new List<Command>();
			Exceptions = new List<CifImportException>();
		}

	    /// <summary>
	    /// The output order is fixed by the body, not by the parameter order: ATCO line, journeys,
	    /// QD, QY, QX, QL groups, QP, QG, QJ, QW, QC, QV, ZS, ZT. With the defaults only journeys
	    /// and QY lines are written.
	    /// </summary>
	    public List<string> ToStringList(
			bool hasATCOLine = false, 
			bool hasQSs = true, 
			bool hasQPs = false,
			bool hasQLs = false,
			bool hasQVs = false,
			bool hasQDs = false,
			bool hasQYs = true,
			bool hasQXs = false,
			bool hasQGs = false,
			bool hasQJs = false,
			bool hasQWs = false,
			bool hasQCs = false,
            bool hasZSs = false,
            bool hasZTs = false)
	    {
		    var content = new List<string>();

		    // A missing ATCO line is skipped silently even when requested.
		    if (hasATCOLine && ATCOLine != null)
		    {
			    content.Add(ATCOLine.Line);
		    }

		    if (hasQSs)
		    {
			    foreach (var journey in Journeys)
			    {
				    content.AddRange(journey.ToStringList());
			    }
		    }

		    if (hasQDs)
		    {
			    content.AddRange(QDLines.Select(l => l.Line));
		    }

		    if (hasQYs)
		    {
			    content.AddRange(QYLines.Select(l => l.Line));
		    }

		    if (hasQXs)
		    {
			    content.AddRange(QXLines.Select(l => l.Line));
		    }

		    if (hasQLs)
		    {
				foreach (var qLGroup in QLGroups)
				{
					content.AddRange(qLGroup.ToStringList());
				}
		    }

		    if (hasQPs)
		    {
			    content.AddRange(QPLines.Select(l => l.Line));
		    }			

		    if (hasQGs)
		    {
			    content.AddRange(QGLines.Select(l => l.Line));
		    }

		    if (hasQJs)
		    {
			    content.AddRange(QJLines.Select(l => l.Line));
		    }

		    if (hasQWs)
		    {
			    content.AddRange(QWLines.Select(l => l.Line));
		    }

		    if (hasQCs)
		    {
			    content.AddRange(QCLines.Select(l => l.Line));
		    }

		    if (hasQVs)
		    {
			    content.AddRange(QVLines.Select(l => l.Line));
		    }

		    if (hasZSs)
		    {
			    content.AddRange(ZSLines.Select(l => l.Line));
			}

		    if (hasZTs)
			{
			    content.AddRange(ZTLines.Select(l => l.Line));
			}
			
		    return content;
	    }

		/// <summary>
		/// Forces every journey onto the given period first, so the later steps and the default
		/// CleanUp all see the same start and end dates.
		/// </summary>
		public void CleanUp(DateTime startDate, DateTime endDate)
		{
			UpdateWorkingPeriod(startDate, endDate);
			RemoveExpiredExceptions(startDate, endDate);

			// The span is measured between the two DateTimes, so a Monday-to-Monday period (7.0
			// days) still counts as short.
			var isLessThan7Days = (endDate - startDate).TotalDays <= 7;
			if (isLessThan7Days){
				UpdateWorkingDaysForLessThasAWeekRunners(startDate);
			}

			// The first journey's vehicle type becomes the default for the other journeys' empty
			// vehicle types; with no journeys the main pipeline is skipped entirely.
			if (Journeys.Any())
			{
				CleanUp(Journeys.First().Header.VehicleType);
			}
		}
		
		/// <summary>
		/// Replaces, rather than appends to, the stored preprocess commands before running the
		/// pipeline.
		/// </summary>
		public virtual void CleanUp(List<Command> steps, string vehicleType, List<string> operators = null, bool mergeJourneysWithSameHeaders = false, bool ignoreBankHolidayOnlyServices = false)
		{
			PreprocessCommands = steps;
			CleanUp(vehicleType, operators, mergeJourneysWithSameHeaders, ignoreBankHolidayOnlyServices);        
		}
		
		/// <summary>
		/// The order matters: stop fixes run before the QY/QD pruning, and the QY/QD pruning uses
		/// the journey list as it stands at that point, so journeys dropped later by the coverage
		/// check or the bank-holiday filter are not reflected in it.
		/// </summary>
		public virtual void CleanUp(string vehicleType, List<string> operators = null, bool mergeJourneysWithSameHeaders = false, bool ignoreBankHolidayOnlyServices = false, bool cleanupQy = true, bool applyPrecendenceRule = true)
        {
	        // Runs before the preprocess commands, so commands never see QD lines with direction
	        // U.
	        RemoveQDsWithWrongDirection();
			var commandRunner = new CommandHelper(this);
			
			foreach (var command in PreprocessCommands)
	        {
				commandRunner.Execute(command);
	        }

			// set vehicle type for unknown type in header
			foreach (var j in Journeys.Where(j => string.IsNullOrEmpty(j.Header.VehicleType)))
	        {
		        j.Header.VehicleType = vehicleType;
	        }

	        // Merging happens after the default vehicle type is filled in and before stops are
	        // adjusted, so pattern matching compares the raw stop lists.
	        if (mergeJourneysWithSameHeaders)
	        {
		        MergeJourneys();
	        }
			
			RouteManagement();
			RemoveDuplicateStop();
			UpdateQTQOTimingPointIndicator();
			RemoveExpiredQYs();
	        RemoveExpiredQDs();
			RemoveJourneysIsCompletlyCoveredByException();
	        if (applyPrecendenceRule)
	        {
		        ApplyPrecedenceRules();
	        }

			if (cleanupQy)
	        {
		        RemoveQYsWithUnvalidOperator(operators);
	        }

            if (ignoreBankHolidayOnlyServices)
	        {
		        IgnoreBankHolidayOnlyServices();
	        }
        }

		/// <summary>
		/// For each journey, the first valid QV line whose short type matches supplies the trimmed
		/// long type, applied only if it is at most 8 characters. If only invalid QV lines match,
		/// the default type is used; with no matching QV line the type is left unchanged.
		/// </summary>
		public void UpdateByQvLines(string defaultVehicleType)
		{
			foreach (var journey in Journeys)
			{
				var qvLines = QVLines.Where(q => q.IsValid && q.ShortType == journey.Header.VehicleType);
				if (qvLines.Any())
				{
					var newVehicleType = qvLines.First().LongType.TrimEnd().TrimStart().Trim();
					if (newVehicleType.Length <= 8)
					{
						journey.Header.VehicleType = newVehicleType;
					}
				}
				else
				{
					qvLines = QVLines.Where(q => q.ShortType == journey.Header.VehicleType)
						.ToList();
					if (qvLines.Any())
					{
						journey.Header.VehicleType = defaultVehicleType;
					}
				}
			}
		}

		/// <summary>
		/// Each master group collapses to its first non-redundant journey, which absorbs every
		/// later one through Merge. For example, journeys A, B and C sharing one master id leave
		/// only A, with B and C merged into it.
		/// </summary>
		public void MergeJourneys()
		{
			FindMasterJourneys();
			
			foreach (var grp in Journeys
							.GroupBy(j => new {j.MasterJourneyId})
							.Select(grp => new { MasterJourneyIdentifier = grp.Key.MasterJourneyId, JList = grp.ToList(), Count = grp.Count() })
							.ToList())
			{
				if (grp.Count > 1)
				{					
					var index = 0;
					foreach (var j in grp.JList)
					{
						index++;
						if (!j.IsRedundant)
						{
							// Skip(index) starts just after the current journey, so each pair is
							// visited once and later journeys are marked redundant before the
							// outer loop reaches them.
							foreach (var jr in grp.JList.Skip(index).Where(other => !other.IsRedundant))
							{
								j.Merge(jr);
								jr.IsRedundant = true;
							}	
						}												
					}
				}
			}

			// This also drops any journey already marked redundant before this call.
			Journeys = new List<QsVehicleJourney>(Journeys.Where(g => !g.IsRedundant));
		}

		/// <summary>
		/// Groups by route number, direction and operator, then gives each later unassigned journey
		/// the Id of the first earlier unassigned journey whose pattern HasExactSamePattern
		/// accepts. For example, with A, B and C where only A and C match, C gets A's Id, and A and
		/// B then receive their own Ids in the final loop. Ids that were already set are kept.
		/// </summary>
		public void FindMasterJourneys(bool withConsideringDeparturTime = true)
		{	
			foreach (var grp in Journeys
							.GroupBy(j => new { j.Header.RouteNumberId, j.Header.RouteDirection, j.Header.Operator })
							.Select(grp => new { key = grp.Key.RouteNumberId, dir = grp.Key.RouteDirection, ope = grp.Key.Operator, journeys = grp.ToList() })
							.ToList())
			{
				var index = 0;
				foreach (var j in grp.journeys)
				{
					index++;
					if (string.IsNullOrEmpty(j.MasterJourneyId))
					{
						foreach (var jr in grp.journeys.Skip(index).Where(other => string.IsNullOrEmpty(other.MasterJourneyId)))
						{
							// A non-match writes null, which leaves the journey unassigned for a
							// later candidate in the group to claim.
							jr.MasterJourneyId = j.HasExactSamePattern(jr, withConsideringDeparturTime) ? j.Id.ToString() : null;
						}
					}
				}

				// A journey that matched no earlier journey becomes its own master, so every
				// journey ends with a non-empty MasterJourneyId.
				foreach (var j in grp.journeys.Where(j => string.IsNullOrEmpty(j.MasterJourneyId)))
				{
					j.MasterJourneyId = j.Id.ToString();
				}
			}
		}
		
		public void FindMasterRoute()
		{
			MasterRouteFinderHelper.SetMasterRoutesForPtNetworkJourneys(this);
		}

		/// <summary>
		/// Within each group of equal identifiers the first journey keeps its identifier and the
		/// others are renumbered with one counter shared across groups. For example, identifiers X,
		/// X, Y, Y, Y become X, J1, Y, J2, J3.
		/// </summary>
		public void ReplaceDuplicatedJourneyIdentifierinPTnetworkForTXC()
		{
			var groupByJourneyIdentifier = Journeys.GroupBy(j => new { j.Header.JourneyIdentifier }).Select(grp => new { journeys = grp.ToList() }).ToList();

			var index = 0;
			foreach (var g in groupByJourneyIdentifier.Where(g => g.journeys.Count > 1))
			{
				for (var i = 1; i < g.journeys.Count; i++)
				{
					index++;
					g.journeys[i].Header.JourneyIdentifier = "J" + index;
				}					
			}

			//In case duplicated one is not in subsequent order in journey list
			foreach (var j in Journeys.Where(j => string.IsNullOrEmpty(j.Header.JourneyIdentifier)))
			{
				index++;
				j.Header.JourneyIdentifier = "J" + index;
			}

		}

		/// <summary>
		/// Within each route number, the operator seen first keeps the route number and every other
		/// operator's journeys get "V" plus a counter shared across all routes. For example, route
		/// 10 run by operators A, B and C leaves A on 10, moves B to V1 and C to V2.
		/// </summary>
		public void ReplaceDuplicatedServiceCodeinPTNetworkForTXC()
		{
			// Group Services by Line in header
			var groups = Journeys.GroupBy(j => new { j.Header.RouteNumberId }).Select(grp => new { journeys = grp.ToList() }).ToList();

			var index = 0;
			foreach (var g in groups)
			{
				// In each group, if there is more than one operator, then new service codes must be created for every extra operator
				if (g.journeys.Select(j => j.Header.Operator).ToList().Distinct().Count() > 1)
				{
					// Distinct keeps first-appearance order, so "first operator" means the
					// operator of the earliest journey in the group.
					foreach (var op in g.journeys.Select(j => j.Header.Operator).ToList().Distinct().Skip(1))		// skip first operator
					{
						index++;
						g.journeys.ForEach(j =>
						{
							if (j.Header.Operator.Equals(op))
							{
								j.Header.RouteNumberId = "V" + index;
							}
						});
					}
				}
			}
		}

		/// <summary>
		/// Every journey whose identifier is shared, including the first one, is renamed through
		/// newIdCreator with a running index from 1 and an empty string. The old-to-new map keeps
		/// the new ids in journey order; for example, two journeys with identifier 5 map 5 to the
		/// ids made for indexes 1 and 2.
		/// </summary>
		public virtual void MakeUniqueIds(Func<Tuple<int, string>, string> newIdCreator, bool withQyUpdate = false)
		{
			var duplicateJourneyIds = new HashSet<string>(Journeys.GroupBy(i => i.Header.JourneyIdentifier)
																	.Select(grp => new { total = grp.Count(), key = grp.Key }  )
																	.Where(r => r.total > 1)
																	.Select(r => r.key));
			
			var index = 0;
			var result = new Dictionary<string,List<string>>();
			foreach (var j in Journeys.Where(j => duplicateJourneyIds.Contains(j.Header.JourneyIdentifier)))
			{
				index++;
				var newId = newIdCreator(new Tuple<int, string>(index, string.Empty));
				if (result.ContainsKey(j.Header.JourneyIdentifier))
				{
					result[j.Header.JourneyIdentifier].Add(newId);
				}
				else
				{
					result.Add(j.Header.JourneyIdentifier, new List<string>{newId});
				}

				j.Header.JourneyIdentifier = newId;
			}

			if (withQyUpdate)
			{	
				UpdateQyBasedOnNewJourneyIdentifier(result);
			}
		}

		/// <summary>
		/// Adds new QY records and keeps the originals. A QY is copied only when both of its
		/// journey identifiers were renamed, once for every pairing of their new ids; 2 new ids on
		/// one side and 3 on the other add 6 records.
		/// </summary>
		public void UpdateQyBasedOnNewJourneyIdentifier(Dictionary<string, List<string>> oldIdtoNewId)
		{
			var addQys = new List<QYLine>();
			foreach (var qy in QYLines)
			{
				if (oldIdtoNewId.ContainsKey(qy.JourneyIdentifier1))
				{
					// The Where condition does not depend on newId1, so either all of the first
					// side's new ids are paired or none are.
					foreach (var newId1 in oldIdtoNewId[qy.JourneyIdentifier1].Where(newId1 => oldIdtoNewId.ContainsKey(qy.JourneyIdentifier2)))
					{
						addQys.AddRange(oldIdtoNewId[qy.JourneyIdentifier2]
							.Select(newId2 => new QYLine(qy.Line) {JourneyIdentifier1 = newId1, JourneyIdentifier2 = newId2}));
					}
				}
			}
			
			QYLines.AddRange(addQys);
		}

		public void IgnoreBankHolidayOnlyServices()
		{
			// Journeys whose header BankHoliday value is B are removed; every other value is kept.
			Journeys = Journeys.Where(j => j.Header.BankHoliday != CIFBankHolidayType.B).ToList();
		}



		/// <summary>
		/// Drops journeys with fewer than two stops, then makes a QI at either end into a proper
		/// origin (QO) or destination (QT). Only location, the departure or arrival time, bay,
		/// timing point and fare stage carry over.
		/// </summary>
		private void RouteManagement()
		{
			// remove journeyes which don't have more than 2 stops
			Journeys = Journeys.Where(j => j.Stops.Count > 1).ToList();

			// Check if departure time of origin is valid or not, (L1,1)
			foreach (var j in Journeys.Where(j => j.Stops.First() is QILine))
			{
				// When a journey has exactly two QI stops, both are replaced: the first here and
				// the second in the next loop.
				var qiLine = (j.Stops.First() as QILine).Clone() as QILine; 
				j.Stops[0] = new QOLine(qiLine.Location, qiLine.PublishedDepartureTime, qiLine.BayNumber, qiLine.TimingPointIndicator, qiLine.FareStageIndicator);
            }

			// Check if arrival time of destination is valid or not, (L1,2)
			foreach (var j in Journeys.Where(j => j.Stops.Last() is QILine))
			{
				var qiLine = (j.Stops[j.Stops.Count - 1] as QILine).Clone() as QILine;
				j.Stops[j.Stops.Count - 1] = new QTLine(qiLine.Location, qiLine.PublishedArrivalTime, qiLine.BayNumber, qiLine.TimingPointIndicator, qiLine.FareStageIndicator);
			}
		}

		private void RemoveDuplicateStop()
		{
			// There is a rrule which prevents two consequitive duplicate stops
			// and in the below process I remove second dupplicate one
			// (stop1, stop2, stop2, ...) => (stop1, stop2, ...) 
			// (stop1, stop1, stop2, ...) => (stop1, stop2, ...) 
			foreach (var journey in Journeys)
			{
				for (var i = 0; i < journey.Stops.Count - 1; i++)
				{
					if (i > journey.Stops.Count - 1)
						break;
					if (journey.Stops[i].Location == journey.Stops[i + 1].Location)
					{
						// Removing the earlier stop when the later one is a QT keeps the journey
						// ending in its QT; for example, (s1, s2, s2 as QT) becomes (s1, s2 as
						// QT).
						if (journey.Stops[i + 1] is QTLine)
						{
							journey.Stops.RemoveAt(i);
						}
						else
						{
							journey.Stops.RemoveAt(i + 1);
						}
						// The stop shifted into place is compared again, so a run of three or
						// more comes down to one.
						i--;
					}
					
				}
			}
		}

		/// <summary>
		/// A null collection disables the filter. Otherwise both operators of a QY must be in the
		/// collection after lowercasing, so its entries have to be lowercase, and an empty
		/// collection removes every QY.
		/// </summary>
		public void RemoveQYsWithUnvalidOperator(ICollection<string> operators)
		{
			if (operators == null)
				return;

			QYLines = QYLines.Where(qy =>
										operators.Contains(qy.Operator1.ToLower()) &&
										operators.Contains(qy.Operator2.ToLower())
			).ToList();
		}

		private void UpdateQTQOTimingPointIndicator()
		{
			// If any of final stop of QT and QT has T0, update all to be T1
			foreach (var j in Journeys.Where(j => j.Stops.Any(s => (s is QTLine || s is QOLine) && s.TimingPointIndicator == CIFTimingPointIndicator.T0)))
			{
				// QI stops with T0 are left unchanged; only origin and destination records are
				// raised to T1.
				foreach (var qolqt in j.Stops.Where(s => (s is QTLine || s is QOLine) && s.TimingPointIndicator == CIFTimingPointIndicator.T0))
				{
					qolqt.TimingPointIndicator = CIFTimingPointIndicator.T1;
				}
			}
		}

		private void RemoveExpiredQYs()
		{
			var jIdentifiers = Journeys.Select(j => j.Header.JourneyIdentifier).ToArray();
			// Keeps a QY only while both linked journey identifiers still belong to a journey in
			// the current list.
			QYLines = QYLines.Where(qy => jIdentifiers.Contains(qy.JourneyIdentifier1) && jIdentifiers.Contains(qy.JourneyIdentifier2)).ToList();
		}

		private void RemoveExpiredQDs()
		{
			// Keeps a QD only if some remaining journey has the same route number, operator and
			// direction.
			QDLines = QDLines.Where(qd => Journeys.Any(j => j.Header.RouteNumberId == qd.RouteNumberId && j.Header.Operator == qd.Operator && j.Header.RouteDirection == qd.RouteDirection)).ToList();
		}

		/// <summary>
		/// For short journeys the weekday flags are rebuilt from the dates in range. Exceptions
		/// that overlap the journey period at all are kept and clamped into it; for example, with a
		/// journey running from day 1 to day 10, an exception from 5 to 15 becomes 5 to 10, and one
		/// from 11 to 15 is dropped.
		/// </summary>
		private void ApplyPrecedenceRules()
		{
			// if working period is less than a week and runners inside this period are not operational on some days
			// then IsOperatesOnXDay => false
			foreach (var journey in Journeys.Where(j => (j.Header.EndDateOfOperation - j.Header.StartDateOfOperation).TotalDays + 1 < 7)) // added 1 days, because the start day is absent, for example 06/08 - 11/08 is 5 days !!!
			{
				// Example: a Monday-to-Friday period gives 4 + 1 = 5 days, so only the Monday to
				// Friday flags are set after the reset.
				journey.Header.ResetWorkingDays();
				for (var day = journey.Header.StartDateOfOperation; day <= journey.Header.EndDateOfOperation; day = day.AddDays(1))
				{
					journey.Header.SetWorkingDays(day.DayOfWeek);
				}
			}

			// Change the start/end date for Exceptions in order to sync with the journeys.
			foreach (var journey in Journeys.Where(j => j.ExceptionLines.Any()))
			{
				// no exception must be out of bound of QS
				journey.ExceptionLines = journey.ExceptionLines
											.Where(je => 
													(je.StartOfExceptionalPeriod.Ticks >= journey.Header.StartDateOfOperation.Ticks &&
													 je.StartOfExceptionalPeriod.Ticks <= journey.Header.EndDateOfOperation.Ticks) ||
													(je.EndOfExceptionalPeriod.Ticks >= journey.Header.StartDateOfOperation.Ticks &&
													 je.EndOfExceptionalPeriod.Ticks <= journey.Header.EndDateOfOperation.Ticks) ||
													(je.EndOfExceptionalPeriod.Ticks >= journey.Header.EndDateOfOperation.Ticks &&
													 je.StartOfExceptionalPeriod.Ticks <= journey.Header.StartDateOfOperation.Ticks)
											).ToList();

				// no exception exception must start before QS start date
				foreach (var qyl in journey.ExceptionLines.Where(exception => exception.StartOfExceptionalPeriod < journey.Header.StartDateOfOperation))
				{
					qyl.StartOfExceptionalPeriod = journey.Header.StartDateOfOperation;
				}

				// no exception exception must end after QS end date
				foreach (var qyl in journey.ExceptionLines.Where(exception => exception.EndOfExceptionalPeriod > journey.Header.EndDateOfOperation))
				{
					qyl.EndOfExceptionalPeriod = journey.Header.EndDateOfOperation;
				}
			}
		}
		
		/// <summary>
		/// Only journeys whose exceptions are all NotOperate are considered, and one single
		/// exception must span the whole period. Two exceptions covering days 1–5 and 6–10 of a
		/// 1–10 journey do not remove it.
		/// </summary>
		private void RemoveJourneysIsCompletlyCoveredByException()
		{
			// I remove QS which has all exception lines such : QE 0 OperateCode are covered journey period
			foreach (var j in Journeys.Where(j => j.ExceptionLines.Any(e => e.OperationCode == CIFQEOperationCode.NotOperate) && j.ExceptionLines.Count() == j.ExceptionLines.Count(e => e.OperationCode == CIFQEOperationCode.NotOperate))
											.SelectMany(journey => journey.ExceptionLines, (journey, qeLine) => new {journey, qeLine})
											.Where(a => a.journey.Header.StartDateOfOperation >= a.qeLine.StartOfExceptionalPeriod && a.journey.Header.EndDateOfOperation <= a.qeLine.EndOfExceptionalPeriod)
											.Select(a => a.journey))
			{
				j.IsRedundant = true;
			}

			// Also drops journeys marked redundant earlier, for example by MergeJourneys.
			Journeys = Journeys.Where(j => !j.IsRedundant).ToList();
		}
		
		private void RemoveQDsWithWrongDirection()
		{
			// Edits QDLines in place rather than replacing the list.
			QDLines.RemoveAll(qd => qd.RouteDirection == CIFDirection.U);
		}

		private void UpdateWorkingPeriod(DateTime startOfPeriod, DateTime endOfPeriod)
		{
			// Overwrites every journey's period, whatever dates its header had.
			foreach (var journey in Journeys)
			{
				journey.Header.StartDateOfOperation = startOfPeriod;
				journey.Header.EndDateOfOperation = endOfPeriod;
			}
		}

		private void RemoveExpiredExceptions(DateTime startOfPeriod, DateTime endOfPeriod)
		{
			// Only journeys holding at least one exception that ended before now are touched. In
			// those journeys, every exception lying wholly outside the period is removed,
			// including future ones; other journeys keep their exceptions unchanged.
			foreach (var journey in Journeys.Where(j =>j.ExceptionLines.Any(e => DateTime.Now > e.EndOfExceptionalPeriod)))
			{
				journey.ExceptionLines.RemoveAll(e => startOfPeriod > e.EndOfExceptionalPeriod || endOfPeriod < e.StartOfExceptionalPeriod);
			}
		}

		private void UpdateWorkingDaysForLessThasAWeekRunners(DateTime startOfPeriod)
		{
			// Each weekday's date is its first one from the start date on, so the seven dates are
			// the days of the period. Exceptions are tested against those seven dates only.
			DateTime FirstOnOrAfterStart(DayOfWeek day) => startOfPeriod.AddDays(((int)day - (int)startOfPeriod.DayOfWeek + 7) % 7);
			// Example: with a Wednesday start, Monday gives (1 − 3 + 7) % 7 = 5, so the following
			// Monday, and Friday gives 2 days later.
			var monday = FirstOnOrAfterStart(DayOfWeek.Monday);
			var tuesday = FirstOnOrAfterStart(DayOfWeek.Tuesday);
			var wednesday = FirstOnOrAfterStart(DayOfWeek.Wednesday);
			var thursday = FirstOnOrAfterStart(DayOfWeek.Thursday);
			var friday = FirstOnOrAfterStart(DayOfWeek.Friday);
			var saturday = FirstOnOrAfterStart(DayOfWeek.Saturday);
			var sunday = FirstOnOrAfterStart(DayOfWeek.Sunday);

			var redundantJourneyIndexes = new HashSet<int>();
			for (var i = 0; i < Journeys.Count; i++)
			{
				// Flags are only cleared here, never set, so a weekday already off stays off.
				foreach (var exception in Journeys[i].ExceptionLines.Where(e => e.OperationCode == CIFQEOperationCode.NotOperate))
				{
					if (exception.StartOfExceptionalPeriod <= monday && exception.EndOfExceptionalPeriod >= monday)
					{
						Journeys[i].Header.IsOperatesOnMonday = false;
					}
					if (exception.StartOfExceptionalPeriod <= tuesday && exception.EndOfExceptionalPeriod >= tuesday)
					{
						Journeys[i].Header.IsOperatesOnTuesday = false;
					}
					if (exception.StartOfExceptionalPeriod <= wednesday && exception.EndOfExceptionalPeriod >= wednesday)
					{
						Journeys[i].Header.IsOperatesOnWednesday = false;
					}
					if (exception.StartOfExceptionalPeriod <= thursday && exception.EndOfExceptionalPeriod >= thursday)
					{
						Journeys[i].Header.IsOperatesOnThursday = false;
					}
					if (exception.StartOfExceptionalPeriod <= friday && exception.EndOfExceptionalPeriod >= friday)
					{
						Journeys[i].Header.IsOperatesOnFriday = false;
					}
					if (exception.StartOfExceptionalPeriod <= saturday && exception.EndOfExceptionalPeriod >= saturday)
					{
						Journeys[i].Header.IsOperatesOnSaturday = false;
					}
					if (exception.StartOfExceptionalPeriod <= sunday && exception.EndOfExceptionalPeriod >= sunday)
					{
						Journeys[i].Header.IsOperatesOnSunday = false;
					}
				}

				// journeys which don't serve on anyday of a week
				if (!Journeys[i].Header.IsOperatesOnMonday && 
					!Journeys[i].Header.IsOperatesOnTuesday && 
					!Journeys[i].Header.IsOperatesOnWednesday && 
					!Journeys[i].Header.IsOperatesOnThursday && 
					!Journeys[i].Header.IsOperatesOnFriday && 
					!Journeys[i].Header.IsOperatesOnSaturday && 
					!Journeys[i].Header.IsOperatesOnSunday)
				{
					// Indexes are collected first and the list rebuilt afterwards, so removal does
					// not shift positions during the scan.
					redundantJourneyIndexes.Add(i);
				}
			}

			// removing journeys which are not operated on anyday
			var journeys = new List<QsVehicleJourney>();
			for (var i = 0; i < Journeys.Count; i++)
			{
				if (!redundantJourneyIndexes.Contains(i))
				{
					journeys.Add(Journeys[i]);
				}
			}

			Journeys = journeys;
		}

		/// <summary>
		/// Finds journeys which have any inconsistency between days of week and days of operation
		/// </summary>
		/// <returns></returns>
		public List<InconsistencyBetweenWeekdaysAndDaysofWorking> FindInconsistencyBetweenWeekdaysAndDaysofWorking()
		{
			var result = new List<InconsistencyBetweenWeekdaysAndDaysofWorking>();
			// The filter uses the raw span below 7 days, so a period of exactly seven days is not
			// checked. A journey is reported when a weekday flag is set but that weekday never
			// falls in its period; a weekday that falls in the period with its flag off is not
			// reported. For example, a Monday-to-Wednesday period with the Friday flag set is
			// reported.
			foreach (var journey in Journeys.Where(j => (j.Header.EndDateOfOperation - j.Header.StartDateOfOperation).TotalDays < 7))
			{
				var hasMonday = false;
				var hasTuesday = false;
				var hasWednesday = false;
				var hasThursday = false;
				var hasFriday = false;
				var hasSaturday = false;
				var hasSunday = false;

				// Comparing day.Date with the end date lets a start time later than the end date's
				// time still include the last calendar day.
				for (var day = journey.Header.StartDateOfOperation; day.Date <= journey.Header.EndDateOfOperation; day = day.AddDays(1))
				{
					if (day.DayOfWeek == DayOfWeek.Monday)
						hasMonday = true;

					if (day.DayOfWeek == DayOfWeek.Tuesday)
						hasTuesday = true;

					if (day.DayOfWeek == DayOfWeek.Wednesday)
						hasWednesday = true;

					if (day.DayOfWeek == DayOfWeek.Thursday)
						hasThursday = true;

					if (day.DayOfWeek == DayOfWeek.Friday)
						hasFriday = true;

					if (day.DayOfWeek == DayOfWeek.Saturday)
						hasSaturday = true;

					if (day.DayOfWeek == DayOfWeek.Sunday)
						hasSunday = true;
				}

				if ((journey.Header.IsOperatesOnMonday && (hasMonday != journey.Header.IsOperatesOnMonday)) || 
					(journey.Header.IsOperatesOnTuesday && (hasTuesday != journey.Header.IsOperatesOnTuesday)) || 
					(journey.Header.IsOperatesOnWednesday && (hasWednesday != journey.Header.IsOperatesOnWednesday)) ||
					(journey.Header.IsOperatesOnThursday && (hasThursday != journey.Header.IsOperatesOnThursday)) ||
					(journey.Header.IsOperatesOnFriday && (hasFriday != journey.Header.IsOperatesOnFriday)) ||
					(journey.Header.IsOperatesOnSaturday && (hasSaturday != journey.Header.IsOperatesOnSaturday)) ||
					(journey.Header.IsOperatesOnSunday && (hasSunday != journey.Header.IsOperatesOnSunday))
					)
				{
					result.Add(new InconsistencyBetweenWeekdaysAndDaysofWorking()
					{
						Id = journey.Header.RouteNumberId,
						Operator = journey.Header.Operator,
						RawLine = journey.Header.Line,
						Start =  journey.Header.StartDateOfOperation,
						End = journey.Header.EndDateOfOperation
					});
                }
			}

			return result;
		}
		
		public List<BackwardTiming> FindBackwardsTime()
		{
			var result = new List<BackwardTiming>();
			foreach (var journey in Journeys)
			{
				// Starting at 1 pairs each stop with the one before it, so the first stop is never
				// checked as a destination.
				for (var i = 1; i < journey.Stops.Count; i++)
				{
					var fromStop = journey.Stops[i - 1];
					var toStop = journey.Stops[i];
					var stop = toStop as QILine;
					
					// A negative run time is always reported. Otherwise only a QI stop is
					// reported, when its arrival is later than its departure by less than 12
					// hours. Pass-through stops (N) always qualify. P stops qualify only if the
					// arrival hour and minute are both non-zero, and S stops only if the departure
					// hour and minute are both non-zero.
					if (toStop.RunTime < 0)
					{}
					else if (stop != null && (stop.PublishedArrivalTime > stop.PublishedDepartureTime && Math.Abs((stop.PublishedDepartureTime - stop.PublishedArrivalTime).TotalMinutes) < 12 * 60 && stop.ActivityFlag == CIFActivity.N)
					   || (stop != null && (stop.PublishedArrivalTime > stop.PublishedDepartureTime && Math.Abs((stop.PublishedDepartureTime - stop.PublishedArrivalTime).TotalMinutes) < 12 * 60 && stop.ActivityFlag == CIFActivity.P && stop.PublishedArrivalTime.Hour != 0 && stop.PublishedArrivalTime.Minute != 0))
					   || (stop != null && (stop.PublishedArrivalTime > stop.PublishedDepartureTime && Math.Abs((stop.PublishedDepartureTime - stop.PublishedArrivalTime).TotalMinutes) < 12 * 60 && stop.ActivityFlag == CIFActivity.S && stop.PublishedDepartureTime.Hour != 0 && stop.PublishedDepartureTime.Minute != 0)))
					{ }
					else continue;

					// Reached only when one of the two conditions above held. StopOrder is the
					// 1-based position of the later stop.
					result.Add(new BackwardTiming() 
					{
						Operator = journey.Header.Operator,
						RouteNumberId = journey.Header.RouteNumberId,
						RouteDirection = journey.Header.RouteDirection.ToString(),
						JourneyId = journey.Header.JourneyIdentifier,
						StopOrder= (i + 1).ToString(),
						FromStopLine = fromStop.Line,
						FromStop = fromStop.Location,
						FromTime = fromStop.GenericTime,
						ToStopLine = toStop.Line,
						ToStop = toStop.Location,
						ToTime = toStop.GenericTime,
						RunTime = toStop.RunTime
					});
				}
			}

			return result;
		}

	    public List<DateProblem> FindDateProblems()
	    {
		    // Dates are written with ToShortDateString, so their text follows the current culture.
		    return Journeys.Where(j => !j.Header.HasRightDateFormat())
			    .Select(journey => new DateProblem
			    {
				    Operator = journey.Header.Operator,
				    Id = journey.Header.RouteNumberId,
				    RawLine = journey.Header.Line,
				    Start = journey.Header.StartDateOfOperation.ToShortDateString(),
				    End = journey.Header.EndDateOfOperation.ToShortDateString()
			    })
			    .ToList();
	    }

	    public IEnumerable<string> MissedNaptan(HashSet<string> stops)
		{
			// Deferred LINQ: Journeys and the stops set are read when the result is enumerated,
			// not when this method returns.
			return (Journeys.SelectMany(qsVehicleJourney => qsVehicleJourney.Stops, (qsVehicleJourney, j) => j.Location))
				.Distinct()
				.Where(s => !stops.Contains(s))
				.Distinct();
		}

	    public BaseLine CreateLine(string line)
	    {
		    // The record is returned even when it is too short; the problem is only logged to
		    // Exceptions.
		    var baseLine = CreateLineWithNoCheck(line);

			ReportLengthProblems(baseLine.Type, line);

			return baseLine;
	    }

	    public static BaseLine CreateLineWithNoCheck(string line)
	    {
		    // The line is parsed once as a BaseLine just to read its type, then parsed again as
		    // the matching subclass; a type not listed below stays a plain BaseLine.
		    BaseLine baseLine = new BaseLine(line);
		    switch (baseLine.Type)
		    {
			    case CIFLineType.AT:
				    baseLine = new ATCOLine(line);
				    break;
			    case CIFLineType.QS:
				    baseLine = new QSLine(line);
				    break;
			    case CIFLineType.QO:
				    baseLine = new QOLine(line);
				    break;
			    case CIFLineType.QI:
				    baseLine = new QILine(line);
				    break;
			    case CIFLineType.QE:
				    baseLine = new QELine(line);
				    break;
			    case CIFLineType.QN:
				    baseLine = new QNLine(line);
				    break;
			    case CIFLineType.QT:
				    baseLine = new QTLine(line);
				    break;
			    case CIFLineType.QL:
				    baseLine = new QLLine(line);
				    break;
			    case CIFLineType.QB:
				    baseLine = new QBLine(line);
				    break;
			    case CIFLineType.QD:
				    baseLine = new QDLine(line);
				    break;
			    case CIFLineType.QY:
				    baseLine = new QYLine(line);
				    break;
                case CIFLineType.QX:
                    baseLine = new QXLine(line);
                    break;
                case CIFLineType.QG:
                    baseLine = new QGLine(line);
                    break;
				case CIFLineType.QJ:
                    baseLine = new QJLine(line);
                    break;
				case CIFLineType.QW:
                    baseLine = new QWLine(line);
                    break;
				case CIFLineType.QC:
                    baseLine = new QCLine(line);
                    break;
				case CIFLineType.ZN:
					// Depends on the static IsNx, so it uses the value set by the most recently
					// constructed PTNetwork.
					baseLine = IsNx ? new NxZnLine(line) : new ZNLine(line);
					break;
				case CIFLineType.ZS:
					baseLine = new ZSLine(line);
					break;
				case CIFLineType.ZJ:
					baseLine = new ZJLine(line);
					break;
				case CIFLineType.ZT:
					baseLine = new ZTLine(line);
					break;
				case CIFLineType.QV:
					baseLine = new QVLine(line);
					break;
				case CIFLineType.QP:
					baseLine = new QPLine(line);
					break;
		    }

		    return baseLine;
	    }

	    public bool ReportLengthProblems(CIFLineType type, string line)
	    {
		    // GetValidLength returns -1 for every type except QS, so only QS lines can ever be
		    // reported.
		    int validSize = GetValidLength(type);
		    if (validSize > line.Length)
		    {
			    Exceptions.Add(new ShortLineLengthException
			    {
				    ValidLength = validSize,
				    CurrentLength = line.Length,
					Line = line,
				    Type = type
			    });
                return true;
            }

		    return false;
	    }

	    private static int GetValidLength(CIFLineType type)
	    {
		    switch (type)
		    {
			    case CIFLineType.QS:
				    // An empty QSLine is built only to read its ValidLength.
				    return new QSLine().ValidLength;
		    }

		    return -1;
	    }

	    public void Append(PTNetwork newPt)
	    {
		    // ATCOLine and MasterRoutes are not copied, and the preprocess commands of both
		    // networks are kept in order.
		    Journeys.AddRange(newPt.Journeys);
		    QLGroups.AddRange(newPt.QLGroups);
		    QVLines.AddRange(newPt.QVLines);
		    QDLines.AddRange(newPt.QDLines);
		    QYLines.AddRange(newPt.QYLines);
		    QXLines.AddRange(newPt.QXLines);
		    QPLines.AddRange(newPt.QPLines);
		    QGLines.AddRange(newPt.QGLines);
		    QJLines.AddRange(newPt.QJLines);
		    QWLines.AddRange(newPt.QWLines);
		    QCLines.AddRange(newPt.QCLines);
		    ZSLines.AddRange(newPt.ZSLines);
		    ZTLines.AddRange(newPt.ZTLines);
		    UnknownLines.AddRange(newPt.UnknownLines);
		    PreprocessCommands.AddRange(newPt.PreprocessCommands);
		    Exceptions.AddRange(newPt.Exceptions);
	    }
		
		public void CalculateHighSpeedForJourneys(Dictionary<string, NaPTANStop> naPtanStops, double maxSpeed = 250, int maxDistanceWithZeroTime = 5000)
		{
			// ignore clock changeover dates
			var ignoreDates = new List<DateTime>();
			ignoreDates.Add(new DateTime(2018, 3, 24));
			ignoreDates.Add(new DateTime(2018, 3, 25));
			ignoreDates.Add(new DateTime(2018, 10, 27));
			ignoreDates.Add(new DateTime(2018, 10, 28));
			ignoreDates.Add(new DateTime(2019, 3, 30));
			ignoreDates.Add(new DateTime(2019, 3, 31));
			ignoreDates.Add(new DateTime(2019, 10, 26));
			ignoreDates.Add(new DateTime(2019, 10, 27));
			ignoreDates.Add(new DateTime(2020, 3, 28));
			ignoreDates.Add(new DateTime(2020, 3, 29));
			ignoreDates.Add(new DateTime(2020, 10, 24));
			ignoreDates.Add(new DateTime(2020, 10, 25));
			ignoreDates.Add(new DateTime(2021, 3, 27));
			ignoreDates.Add(new DateTime(2021, 3, 28));
			ignoreDates.Add(new DateTime(2021, 10, 30));
			ignoreDates.Add(new DateTime(2021, 10, 31));


			// Stop codes map to points built from easting and northing, and Distance between them
			// feeds both checks below.
			var stopHash = naPtanStops.ToDictionary(d => d.Key, d => new PrivoraPoint(d.Value.Easting, d.Value.Northing)) ;
			// This is exact DateTime equality, so a start date carrying a time of day is not
			// skipped.
			foreach (var qsVehicleJourney in Journeys.Where(journey => !ignoreDates.Contains(journey.Header.StartDateOfOperation)))
			{
				for (var i = 0; i < (qsVehicleJourney.Stops.Count - 1); i++)
				{
					var fromStop = qsVehicleJourney.Stops[i];
					var toStop = qsVehicleJourney.Stops[i + 1];
					if (stopHash.ContainsKey(fromStop.Location) && stopHash.ContainsKey(toStop.Location))
					{
						var distance = stopHash[fromStop.Location].Distance(stopHash[toStop.Location]);
						// A zero run time cannot give a speed, so such a leg is judged only by its
						// distance against maxDistanceWithZeroTime.
						if (toStop.RunTime == 0)
						{
							if (distance > maxDistanceWithZeroTime)
							{
								Exceptions.Add(new ZeroTimeButLongDistanceException
								{
									Operator = qsVehicleJourney.Header.Operator,
									Direction = qsVehicleJourney.Header.RouteDirection.ToString(),
									IdLineName = qsVehicleJourney.Header.RouteNumberId,
									FirstStopCode = fromStop.Location,
									SecondStopCode = toStop.Location,
									Distance = distance,
									ArrivalDepartureTime = fromStop.GenericTime,
									Runtime = toStop.RunTime,
									FromStopLine = fromStop.Line,
									ToStopLine = toStop.Line,
									QsLine = qsVehicleJourney.Header.Line
								});
							}
						}
						else
						{
                            // RunTime is multiplied by 60 and the ratio by 3.6, so with distance
                            // in metres and run time in minutes the result is in km/h. For
                            // example, 5000 m in 1 minute gives 5000 / 60 × 3.6 = 300, which is
                            // above the default of 250; a negative run time gives a negative speed
                            // and is never reported.
                            var speed = Math.Round(distance / (toStop.RunTime * 60) * 3.6);
							if (speed > maxSpeed)
							{
								Exceptions.Add(new HighSpeedException
								{
									Operator = qsVehicleJourney.Header.Operator,
									Direction = qsVehicleJourney.Header.RouteDirection.ToString(),
									IdLineName = qsVehicleJourney.Header.RouteNumberId,
									FirstStopCode = fromStop.Location,
									SecondStopCode = toStop.Location,
									Speed = speed,
									Distance = distance,
									DepartureTime = fromStop.GenericTime,
									ArrivalTime = toStop.GenericTime,
									FromStopLine = fromStop.Line,
									ToStopLine = toStop.Line,
									QsLine = qsVehicleJourney.Header.Line
								});
							}
						}						
					}
				}
			}
		}

		public void ReportIncompleteQsProblems(CIFLineType type, string line)
		{
			// Only records the problem; the caller decides what to do with the incomplete QS.
			Exceptions.Add(new QsIncompleteProblem
			{
				Line = line,
				Type = type
			});
		}
	}
}
