/*
 * Turns operator data into PTI operator records, either from full QP operator lines or from bare
 * operator code strings. Each constructor fills only one source list, and FillOperators picks its
 * branch by checking whether the QP list exists. Both paths look up a licence number by trimmed
 * code in the optional NOC-to-licence map. They also mark every record as a new revision 1 stamped
 * with the current PTI date.
 */
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Contract.Model.TXC_PTI;

namespace Privora.IO.Core.Helper.CIFToTXCPTI
{
    public class TXCPTIOperatorConverter
    {
        private readonly Dictionary<string, string> _nocLicenseMapUsedInCifFile;
        private readonly List<string>               _operatorCodes;
        private readonly List<QPLine>               _operators;

        public TXCPTIOperatorConverter(IEnumerable<QPLine> opertors, Dictionary<string, string> nocLicenseMapUsedInCifFile)
        {
            _nocLicenseMapUsedInCifFile = nocLicenseMapUsedInCifFile;
            _operators = new List<QPLine>();
            // Where is evaluated lazily while _operators grows, so a later line whose Code equals
            // one already added is skipped. The first occurrence wins, and the comparison uses the
            // untrimmed code.
            foreach (QPLine oper in opertors.Where(opertor => _operators.All(o => o.Code != opertor.Code)))
            {
                _operators.Add(oper);
            }
        }

        public TXCPTIOperatorConverter(IEnumerable<string> operatorCodes, Dictionary<string, string> nocLicenseMapUsedInCifFile)
        {
            // Leaves _operators null, which sends FillOperators into the code-only branch;
            // Distinct drops exact duplicate codes.
            _operatorCodes = operatorCodes.Distinct().ToList();
            _nocLicenseMapUsedInCifFile = nocLicenseMapUsedInCifFile;
        }

        internal List<OperatorOperatorPTI> FillOperators()
        {
            var result = new List<OperatorOperatorPTI>();
            if (_operators != null)
            {
                // The short name falls back to the trimmed code when ShortName is blank after
                // trimming, and a blank legal name becomes null. A code missing from the map, or a
                // null map, gives an empty licence number.
                result.AddRange(_operators.Select(oper => new OperatorOperatorPTI
                {
                    Id = oper.Code.Trim() ?? "",
                    OperatorCode = oper.Code.Trim(),
                    OperatorShortName = string.IsNullOrEmpty(oper.ShortName.Trim()) ? oper.Code.Trim() : oper.ShortName.Trim(),
                    OperatorNameOnLicence = string.IsNullOrEmpty(oper.LegalName.Trim()) ? null : oper.LegalName.Trim(),
                    NationalOperatorCode = oper.Code.Trim(),
                    LicenceNumber = _nocLicenseMapUsedInCifFile != null && _nocLicenseMapUsedInCifFile.ContainsKey(oper.Code.Trim()) ? _nocLicenseMapUsedInCifFile[oper.Code.Trim()] : string.Empty,
                    CreationDateTime = TXCPTIDateHelper.GetPTIDateFormatForCurrentDateTime(),
                    RevisionNumber = "1",
                    ModificationDateTime = TXCPTIDateHelper.GetPTIDateFormatForCurrentDateTime(),
                    Modification = "new"
                }));

            }
            else
            {
                foreach (string code in _operatorCodes.Where(code => !result.Exists(r => r.Id == code)))
                {
                    // Code-only records use the raw code as Id, operator code and short name, and
                    // trim it only for the national code and the licence lookup.
                    result.Add(new OperatorOperatorPTI
                    {
                        Id = code ?? "",
                        OperatorCode = code,
                        OperatorShortName = code,
                        NationalOperatorCode = code.Trim(),
                        LicenceNumber = _nocLicenseMapUsedInCifFile != null && _nocLicenseMapUsedInCifFile.ContainsKey(code.Trim()) ? _nocLicenseMapUsedInCifFile[code.Trim()] : string.Empty,
                        CreationDateTime = TXCPTIDateHelper.GetPTIDateFormatForCurrentDateTime(),
                        RevisionNumber = "1",
                        ModificationDateTime = TXCPTIDateHelper.GetPTIDateFormatForCurrentDateTime(),
                        Modification = "new"
                    });
                }
            }
            return result;

        }
    }
}
