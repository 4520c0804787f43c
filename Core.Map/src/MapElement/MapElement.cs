/*
 * Base for map parts that can be shown or hidden. Setting IsVisible raises a change notification
 * and then calls the subclass's Show or Hide.
 */
using GalaSoft.MvvmLight;

namespace Core.Map.MapElement
{
    public abstract class MapElement : ObservableObject
    {
        private bool _isVisible;

        /// <summary>
        /// Shows the element on the map
        /// </summary>
        public abstract void Show();

        /// <summary>
        /// Hides the element from the map.
        /// </summary>
        public abstract void Hide();

        protected MapElement(MapControl mapControl)
        {
            MapControl = mapControl;
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // Setting the same value again does nothing. Because the field starts false,
                // setting false on a new element never calls Hide.
                if (value == _isVisible)
                {
                    return;
                }

                // The notification is raised before Show or Hide runs, so listeners see the new
                // value even if the call fails.
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);

                if (_isVisible)
                {
                    Show();
                }
                else
                {
                    Hide();
                }
            }
        }

        public MapControl MapControl { get; set; }
    }
}
