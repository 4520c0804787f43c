/*
 * Carries the selected features, and whether a popup should show, to selection handlers; the
 * one-argument constructor leaves ShowPopup false.
 */
using System;
using Core.Contract;

namespace Core.Map
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(FeatureCollection selectedFeatures)
        {
            SelectedFeatures = selectedFeatures;
        }

        public SelectionChangedEventArgs(FeatureCollection selectedFeatures, bool showPopup)
            : this(selectedFeatures)
        {
            ShowPopup = showPopup;
        }

        public FeatureCollection SelectedFeatures { get; set; }

        public bool ShowPopup { get; set; }
    }
}
