/*
 * Serializable log entry pairing a LogType with its description text.
 */
using System;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class Log
    {
        public string Description { get; set; }

        public LogType Type { get; set; }

        public Log(LogType type, string description)
        {
            Type = type;
            Description = description;
        }
    }
}
