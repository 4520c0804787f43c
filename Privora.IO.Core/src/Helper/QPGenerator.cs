/*
 * Builds operator lines for only those lookup entries whose key appears in the given operator
 * list, then sorts them by code.
 */
using Privora.IO.Contract;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Core.Helper
{
    public class QPGenerator
    {
        public List<QPLine> Create(List<string> operators, Dictionary<string, OperatorLookup> operatorsLookup)
        {
            List<QPLine> result = new List<QPLine>();

            // Iterating the dictionary means repeated names in the operator list give one line
            // each, and unknown names give none.
            foreach (var o in operatorsLookup.Where(o => operators.Contains(o.Key)))
            {
                result.Add(new QPLine("N", o.Value.Code, o.Value.ShortName, o.Value.LegalName, o.Value.EnquiryPhone, o.Value.ContactPhone));
            }

            result = result.OrderBy(o => o.Code).ToList();

            return result;
        }
    }
}
