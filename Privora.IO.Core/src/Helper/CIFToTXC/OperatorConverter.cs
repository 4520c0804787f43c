/*
 * Builds the operator list from either QPLine records or bare codes, depending on which
 * constructor was used; the other source stays null, and FillOperators picks its branch by
 * checking _operators.
 */
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract;

namespace Privora.IO.Core.Helper.CIFToTXC
{
    public class OperatorConverter
    {
        private readonly List<string> _operatorCodes;
        private readonly List<QPLine> _operators;

        public OperatorConverter(IEnumerable<QPLine> opertors)
        {
            _operators = new List<QPLine>();
            // Keeps the first record for each Code; the lazy filter sees records added earlier in
            // this loop. Codes are compared untrimmed, so AB and AB with a trailing space both
            // stay and map to the same trimmed Id.
            foreach (var opertor in opertors.Where(opertor => _operators.All(o => o.Code != opertor.Code))) _operators.Add(opertor);
        }

        public OperatorConverter(IEnumerable<string> operatorCodes)
        {
            _operatorCodes = operatorCodes.Distinct().ToList();
        }

        internal List<OperatorOperator> FillOperators()
        {
            var result = new List<OperatorOperator>();
            // Values are trimmed before the blank checks: a blank short name falls back to the
            // code, and a blank legal name becomes null.
            if (_operators != null)
                result.AddRange(_operators.Select(oper => new OperatorOperator
                {
                    Id = "OId_" + oper.Code.Trim(),
                    OperatorCode = oper.Code.Trim(),
                    OperatorShortName = string.IsNullOrEmpty(oper.ShortName.Trim()) ? oper.Code.Trim() : oper.ShortName.Trim(),
                    OperatorNameOnLicence = string.IsNullOrEmpty(oper.LegalName.Trim()) ? null : oper.LegalName.Trim(),
                    NationalOperatorCode = oper.Code.Trim()
                }));
            else
                foreach (var code in _operatorCodes.Where(code => !result.Exists(r => r.Id == "OId_" + code)))
                    result.Add(new OperatorOperator
                    {
                        Id = "OId_" + code,
                        OperatorCode = code,
                        OperatorShortName = code,
                        NationalOperatorCode = code
                    });
            return result;
        }
    }
}
