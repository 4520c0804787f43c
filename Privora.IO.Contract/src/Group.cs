/*
 * Abstract base whose AddLine overloads throw NotImplementedException unless a subclass overrides
 * them.
 */
using System;

namespace Privora.IO.Contract
{
    [Serializable]
    public abstract class Group
    {
        public virtual void AddLine(string line)
        {
            throw new NotImplementedException();
        }
        public virtual void AddLine(BaseLine line)
        {
            throw new NotImplementedException();
        }
    }
}
