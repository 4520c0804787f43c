/*
 * Turns CIF ZT lines into serviced organisations, one for each distinct TermCode in
 * first-appearance order, each listing every line with that code as a working-day range.
 */
using Privora.IO.Contract;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Core.Helper.CIFToTXC
{
    public class ServicedOrganisationsConverter
    {
        public static List<ServicedOrganisation> Convert(List<ZTLine> ztLines)
        {
            List<ServicedOrganisation> result = new List<ServicedOrganisation>();

            foreach (var zt in ztLines.GroupBy(ztline => new { ztline.TermCode }).Select(grp => new { TermCode = grp.Key.TermCode, Items = grp.ToList() }).ToList())
            {
                result.Add(new ServicedOrganisation
                {
                    OrganisationCode = zt.TermCode,
                    Name = zt.Items.FirstOrDefault(l => !string.IsNullOrEmpty(l.Description))?.Description,
                    WorkingDays = new List<DateRange>()
                });

                foreach (var t in zt.Items)
                {
                    // Dates are written as yyyy-MM-dd; Last is the organisation just added.
                    result.Last().WorkingDays.Add( new DateRange {
                        StartDate = t.StartDate.ToString("yyyy-MM-dd"),
                        EndDate = t.EndDate.ToString("yyyy-MM-dd")
                    });
                }
            }

            return result;
        }
    }
}
