/*
 * An empty class with only a parameterless constructor and no state.
 */
using System.Windows;

namespace PointMap.Wpf
{
    public class TransitionElement
    {
        public TransitionElement()
        {
            
        }
    }
}
