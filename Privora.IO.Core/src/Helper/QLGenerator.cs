/*
 * Turns stop records into location groups, adding a second group under an alternative code
 * whenever the lookup maps the stop's key to a non-empty value.
 */
using Privora.IO.Contract;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Core.Helper
{
    public class QLGenerator
    {
        public List<QLGroup> Create(Dictionary<string, NaPTANStop> stops, Dictionary<string, string> stopCodeLookups)
        {
            List<QLGroup> result = new List<QLGroup>();

            foreach (KeyValuePair<string, NaPTANStop> st in stops)
            {
                result.Add(new QLGroup(st.Value.ATCOCode, st.Value.ParentLocality, st.Value.NatGazLocality, st.Value.CommonName, st.Value.Identifier, st.Value.Easting, st.Value.Northing, st.Value.NatGazId, st.Value.Town));

                // A missing key returns a default pair whose Value is null, which the check below
                // skips; the lookup is a linear scan per stop.
                KeyValuePair<string, string> sl = stopCodeLookups.FirstOrDefault(l => l.Key == st.Key);
                if (!string.IsNullOrEmpty(sl.Value))
                {
                    result.Add(new QLGroup(sl.Value, st.Value.ParentLocality, st.Value.NatGazLocality, st.Value.CommonName, st.Value.Identifier, st.Value.Easting, st.Value.Northing, st.Value.NatGazId, st.Value.Town));
                }
            }

            return result;
        }
    }
}
