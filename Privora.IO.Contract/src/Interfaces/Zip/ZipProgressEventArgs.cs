/*
 * Progress data for a zip operation: the entry name, the bytes processed and the total length,
 * with a derived percentage.
 */
namespace Privora.IO.Contract.Interfaces.Zip
{
    using System;

    public class ZipProgressEventArgs : EventArgs
    {
        public ZipProgressEventArgs(string name, long processed, long totalLength)
        {
            Name = name;
            Processed = processed;
            TotalLength = totalLength;
        }

        public string Name { get; }

        public float PercentComplete
        {
            get
            {
                // The guard avoids dividing by zero. A zero or negative total reports 0 percent.
                if (TotalLength > 0)
                {
                    // The float cast makes the division fractional. For example, 250 of 1000 gives
                    // 25, not the 0 that integer division would give before multiplying by 100.
                    return (float)Processed / TotalLength * 100;
                }

                return 0;
            }
        }

        public long TotalLength { get; }

        public long Processed { get; }
    }
}
