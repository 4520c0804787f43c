/*
 * Parameterless exception types with no message. NextStopTimeBackwardingException derives from
 * TimeBackwardingException, so a handler catching the base type also catches it.
 */
using System;

namespace Privora.IO.Contract.CIF.Lite
{
    public class UnexpectedItemInHeapException : Exception
    {
        public UnexpectedItemInHeapException() { }
    }

    public class TimeBackwardingException : Exception
    {
        public TimeBackwardingException() { }
    }

    public class NextStopTimeBackwardingException : TimeBackwardingException
    {
        public NextStopTimeBackwardingException() { }
    }

    public class NegativeTotalTimeException : Exception
    {
        public NegativeTotalTimeException() { }
    }
}
