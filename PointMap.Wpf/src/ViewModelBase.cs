/*
 * Hides the inherited Messenger with one static Messenger shared within this assembly.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace PointMap.Wpf
{
    public abstract class ViewModelBase : GalaSoft.MvvmLight.ViewModelBase
    {
        internal static new Messenger Messenger = new Messenger();
    }
}
