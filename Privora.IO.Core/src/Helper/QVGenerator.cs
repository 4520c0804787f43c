/*
 * Emits one vehicle-type line per input string, using the string for both fields and keeping input
 * order and duplicates.
 */
using Privora.IO.Contract;
using System.Collections.Generic;

namespace Privora.IO.Core.Helper
{
    public class QVGenerator
    {
        public List<QVLine> Create(List<string> vheicleTypes)
        {
            List<QVLine> result = new List<QVLine>();
            foreach (var v in vheicleTypes)
            {
                result.Add(new QVLine("N", v, v));
            }

            return result;
        }
    }
}
