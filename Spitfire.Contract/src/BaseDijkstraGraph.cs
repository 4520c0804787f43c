/*
 * Abstract base for search graphs that carries the typed calculation parameters a graph runs with.
 */
using System;

#region Imports


#endregion

namespace Spitfire.Contract
{
    [Serializable]
    public abstract class BaseDijkstraGraph<T> where T : BaseCalculationParams
    {
        public T CalculationParams { get; set; }

        protected BaseDijkstraGraph()
        {
        }
    }
}
