/*
 * Wraps the ThinkGeo WPF map view as a control that turns a bound SourceCollection into one tile
 * overlay per data source. It keeps those overlays in step with the collection's add, move,
 * remove, visibility and style events, and tracks each overlay's drawing progress in DrawingStack.
 * All user gestures go through one TrackOverlay whose track mode comes from the current
 * InteractionMode and shape; when a track ends, OnDragEnded turns the shape into selection queries
 * against _selectionSource, adds it to the edit or marker overlays when drawing, or leaves it in
 * place as a measurement. Selected and highlighted features are FeatureCollections redrawn in two
 * dedicated overlays placed above the data. Other view models drive the control through MvvmLight
 * messages registered in SetupMessengers, and toggling the background map reprojects the view
 * between the data projection and the WMS projection.
 */
namespace Core.Map
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Data;
    using System.Globalization;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Core.Common;
    using Core.Common.Enumerations;
    using Core.Contract;
    using Core.Contract.Cache;
    using Core.Contract.Common.Enums;
    using Core.Contract.Exceptions;
    using Core.Contract.Extensions;
    using Core.Contract.Interfaces;
    using Core.Contract.Params;
    using Core.Contract.Properties;
    using Core.Contract.Sector;
    using Core.Contract.Sources;
    using Core.Contract.Spitfire;
    using Core.Contract.Styles.Interfaces;
    using Core.Map.MapElement;
    using Core.Map.Overlays;
    using Core.Service.Styles;
    using GalaSoft.MvvmLight.CommandWpf;
    using GalaSoft.MvvmLight.Messaging;
    using PointMap.Geometry;
    using PointMap.Memory;
    using ThinkGeo.Core;
    using RectangleShape = ThinkGeo.Core.RectangleShape;
    using System.Windows.Controls;
    using Core.Contract.Events;
    using Core.Contract.Extensions.Helpers;
    using System.Collections.ObjectModel;
    using ZoomLevel = ThinkGeo.Core.ZoomLevel;
    using System.Linq;
    using System.Windows.Media.Imaging;
    using TextBox = System.Windows.Controls.TextBox;
    using Core.Map.Resources;

    #endregion

    /// <summary>
    /// A MapView that also implements INotifyPropertyChanged, so bindings see changes to the plain
    /// CLR properties backed by fields as well as the registered dependency properties.
    /// </summary>
    [Serializable]
    public class MapControl : ThinkGeo.UI.Wpf.MapView, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Every assignment of Layers runs UpdateLayers, which clears all overlays, builds one per
        /// source and subscribes to the new collection's change events.
        /// </summary>
        public static readonly DependencyProperty LayersProperty = DependencyProperty.Register(
                    nameof(Layers),
                    typeof(SourceCollection),
                    typeof(MapControl),
                    new UIPropertyMetadata(null, OnLayersPropertyChanged));

        /// <summary>
        /// Assigning a VectorSource makes it the selection source; any other value, including null
        /// or a sector, drops the selection source and resets the interaction mode to Normal.
        /// </summary>
        public static readonly DependencyProperty SelectedMapVisualProperty = DependencyProperty.Register(
                    "SelectedMapVisual",
                    typeof(IMapVisual),
                    typeof(MapControl),
                    new UIPropertyMetadata(null, OnSelectedMapVisualPropertyChanged));

        /// <summary>
        /// Projection id of the data; the default 0 makes OnMouseMove skip the coordinate readout,
        /// and the value is the source or target of every reprojection to and from the WMS
        /// projection.
        /// </summary>
        public static readonly DependencyProperty ProjectionProperty = DependencyProperty.Register(
                    nameof(Projection),
                    typeof(int),
                    typeof(MapControl),
                    new UIPropertyMetadata(0));

        /// <summary>
        /// Map is the default; Location gives OnLoaded a fixed layout and stops extent changes from
        /// being written back into Layers.CurrentExtent.
        /// </summary>
        public static readonly DependencyProperty ViewModeProperty = DependencyProperty.Register(
                    nameof(ViewMode),
                    typeof(ViewMode),
                    typeof(MapControl),
                    new UIPropertyMetadata(ViewMode.Map));

        /// <summary>
        /// Keys under which the highlight, marker and selection overlays are stored in Overlays;
        /// because of nameof, each key is the constant's own name.
        /// </summary>
        public const string HighlightOverlayId = nameof(HighlightOverlayId);
        public const string MarkerOverlayId = nameof(MarkerOverlayId);
        public const string SelectionOverlayId = nameof(SelectionOverlayId);
        private readonly IGeoStyleService _geoStyleService;
        /// <summary>
        /// Ids of features picked in a list; HighlightFeaturesCommandExecute adds and removes ids
        /// as the list selection changes and highlights the whole set each time.
        /// </summary>
        private readonly Collection<string> _highlightedFeatureIds = new Collection<string>();
        private FeatureCollection _drawnFeatures;
        private DrawShape _drawShape;
        private bool _hasAreaLayer;

        private FeatureCollection _highlightedFeatures;
        private LayerOverlay _highlightOverlay, _selectionOverlay;
        private InteractionMode _interactionMode;
        private bool _isBusy;

        private PointShape _lastMouseClickPosition;
        private string _measurementAmount;
        private MeasureShape _measureShape;
        private PrivoraPoint _mouseWorldPositionGrid;
        private PrivoraPoint _mouseWorldPositionLatLon;
        /// <summary>
        /// Mode held before the latest assignment of InteractionMode; ToggleBackground passes it
        /// back to ChangeInteractionMode as the previous mode.
        /// </summary>
        private InteractionMode _oldIInteractionMode;
        private string _selectionVisibilityText = "Hide";
        private double _scale;
        private FeatureCollection _selectedFeatures;
        private DataTable _selectedFeaturesDataTable;

        /// <summary>
        /// Source id the current selection was made from; RemoveSource clears the selection only
        /// when the removed source has this id.
        /// </summary>
        private string _selectionOverlaySourceId;
        /// <summary>
        /// Vector source that every selection and deselection query runs against; AddSource,
        /// SetSelectionSource and SelectedMapVisual set it, and while it is null the Select methods
        /// throw.
        /// </summary>
        private VectorSource _selectionSource;
        private SelectMode _selectMode;
        private SelectShape _selectShape;

        private bool _showPopup;

        /// <summary>
        /// Marks a selection that is already a retry, so the overlapping-edges error is retried
        /// only once; because the flag is per thread, a retry on a pool thread started by Task.Run
        /// does not affect selections running on other threads.
        /// </summary>
        [ThreadStatic]
        private static bool _isRetryingSelect;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor to be used when we need to listen to the the keyDown 
        /// events raised by the main window
        /// </summary>
        /// <param name="mainWindow"></param>
        public MapControl(Window mainWindow) : this()
        {
            // Messages are registered only in this overload, so a control built with the
            // parameterless constructor reacts to none of them; a null window still gets the
            // registrations but no key handlers.
            SetupMessengers();

            if (mainWindow == null)
            {
                return;
            }

            // Preview key events on the window drive the Ctrl and Alt cursor hints and Ctrl+D in
            // Select mode.
            mainWindow.PreviewKeyDown += MainWindowOnKeyDown;
            mainWindow.PreviewKeyUp += MainWindowOnKeyUp;
        }

        /// <summary>
        ///     Initializes a new instance of the MapControl class.
        /// </summary>
        public MapControl()
        {
            // Initiates runs first because it creates the feature collections, DrawingStack and
            // the selection and highlight overlays that the property setters and event handlers
            // dereference.
            Initiates();

            MapFocusMode = MapFocusMode.Content;

            // The style service is resolved once and used to build the zoom level set of every
            // vector source and sector that is added or redrawn.
            _geoStyleService = AutofacDependencyInjector.ResolveService<IGeoStyleService>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// This method returns the Initial Marker Point On Map, used when we need to to 
        /// ren the previous Layout. When Either Geometry/Fetolayout does not have the 
        /// specific field definitions
        /// </summary>
        // this helper is basically for Spitfire Only as it need the last marker position on the map
        // To Open the Previous Layout From Stop Maintenance.
        public static Marker GetMarker(double x, double y)
        {
            // Builds a point marker using the point icon loaded from a relative path, with zero
            // offsets; the marker has no content, so UpdateDrawnFeatures skips it when collecting
            // labelled markers.
            var marker = new Marker(x, y);
            marker.ImageSource = new BitmapImage(new Uri(@"..\..\Resources\Images\Icons\point_16.png", UriKind.RelativeOrAbsolute));
            marker.YOffset = 0;
            marker.XOffset = 0;
            return marker;
        }

        public Guid CurrentLayerSourceId { get; set; }

        /// <summary>
        /// Holds all the layers used to draw the map. When this property changes,
        /// the <see cref="MapView"/> updates with the source layers.
        /// </summary>
        public SourceCollection Layers
        {
            get => (SourceCollection)GetValue(LayersProperty);
            set => SetValue(LayersProperty, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<ProjectionArgs> OnWMSBackgroundChange;

        /// <summary>
        /// Ids of overlays whose tiles are still being drawn; every change to the collection raises
        /// PropertyChanged for IsDrawing.
        /// </summary>
        public ObservableCollection<string> DrawingStack { get; set; }

        public MapControlInstanceType InstanceType { get; set; }

        /// <summary>
        /// Gets or sets the LastExtent.
        /// </summary>
        /// <value>
        /// The LastExtent.
        /// </value>
        public RectangleShape LastExtent { get; set; }

        public MapMouseButton LastMouseClickButton { get; set; }
        public NorthArrow NorthArrow { get; set; }

        public ObservableCollection<Layer> SelectedLayers { get; set; }


        /// <summary>
        /// Feature layer of the first Area-type vector source in the collection, recomputed on
        /// every collection change; Boundary selection looks up the clicked area in it.
        /// </summary>
        public FeatureLayer TopMostAreaLayer { get; set; }

        /// <summary>
        /// Gets changeTrackInteractionModeCommand.
        /// </summary>
        public ICommand ChangeInteractionModeCommand =>
            new RelayCommand<InteractionMode>(
            mode => { InteractionMode = mode; },
            mode => !Equals(InteractionMode, mode),
            false);

        /// <summary>
        /// Each command property builds a new RelayCommand on every read; the trailing false is
        /// MvvmLight's keepTargetAlive argument, so the command keeps only weak references to this
        /// control's methods.
        /// </summary>
        public RelayCommand<ViewMode> ChangeViewModeCommand => new RelayCommand<ViewMode>(ChangeViewModeCommandExecute, false);

        public RelayCommand ClearDrawingCommand =>
            new RelayCommand(
                ClearDrawingCommandExecute,
                () => ClearDrawingCommandsCanExecute,
                false);

        public RelayCommand ClearMeasurementCommand =>
            new RelayCommand(
                ClearMeasurementCommandExecute,
                () => ClearMeasurementCommandsCanExecute,
                false);

        public RelayCommand ClearSelectionCommand =>
            new RelayCommand(
                ClearSelectionCommandExecute,
                () => SelectionCommandsCanExecute,
                false);
        /// <summary>
        /// Groups draw shapes by geometry kind: the four closed shapes are Area, Polyline is Line
        /// and Point is Point; any other value gives Undifiend. The DrawShape setter compares this
        /// before and after a change.
        /// </summary>
        public VectorType DrawnVectorType
        {
            get
            {
                switch (DrawShape)
                {
                    case DrawShape.Rectangle:
                    case DrawShape.Polygon:
                    case DrawShape.Circle:
                    case DrawShape.Ellipse:
                        return VectorType.Area;
                    case DrawShape.Polyline:
                        return VectorType.Line;
                    case DrawShape.Point:
                        return VectorType.Point;
                }

                return VectorType.Undifiend;
            }
        }
        /// <summary>
        /// HasDrawnFeatures and HasHighlightedFeatures dereference their collections, which
        /// Initiates creates; HasSelectedFeatures also returns false when SelectedFeatures is null.
        /// </summary>
        public bool HasDrawnFeatures => DrawnFeatures.Any();
        public bool HasHighlightedFeatures => HighlightedFeatures.Any();
        public bool HasSelectedFeatures => SelectedFeatures?.Any() == true;
        public bool HasSelectionLayer => _selectionSource != null;

        public RelayCommand<System.Windows.Controls.SelectionChangedEventArgs> HighlightFeaturesCommand =>
            new RelayCommand<System.Windows.Controls.SelectionChangedEventArgs>(HighlightFeaturesCommandExecute, false);

        /// <summary>
        /// True while any overlay id is in DrawingStack, that is, while some overlay has reported
        /// tile progress but has not yet finished drawing.
        /// </summary>
        public bool IsDrawing => DrawingStack.Any();

        /// <summary>
        /// Returns the marker overlay only if it has already been added; unlike InitiateMarker it
        /// never creates one, so callers must handle null.
        /// </summary>
        public SimpleMarkerOverlay SimpleMarkerOverlay
        {
            get
            {
                SimpleMarkerOverlay markerLayer = null;
                if (Overlays.Contains(MarkerOverlayId))
                {
                    markerLayer = Overlays[MarkerOverlayId] as SimpleMarkerOverlay;
                }

                return markerLayer;
            }
        }
        public RelayCommand<bool> VisibilityDrawingCommand => 
            new RelayCommand<bool>(VisibilityDrawingCommandExecute, b => ClearDrawingCommandsCanExecute, false);
        public RelayCommand<RectangleShape> ZoomToExtentCommand => new RelayCommand<RectangleShape>(ZoomToExtentCommandExecute, ZoomToExtentCommandCanExecute, false);

        public RelayCommand<MouseButtonEventArgs> ZoomToFeatureCommand => new RelayCommand<MouseButtonEventArgs>(ZoomToFeatureCommandExecute, ZoomToFeatureCommandCanExecute, false);

        public RelayCommand ZoomToPreviousCommand => new RelayCommand(ZoomToPreviousCommandExecute, false);

        public RelayCommand ZoomToSelectedFeaturesCommand =>
            new RelayCommand(
                ZoomToSelectedFeaturesCommandExecute,
                () => ZoomToSelectedFeaturesCommandCanExecute,
                false);

        /// <summary>
        /// The clear and visibility commands for drawings are enabled while the edit overlay has
        /// shapes or the marker overlay has markers.
        /// </summary>
        private bool ClearDrawingCommandsCanExecute => HasDrawingLayer();

        /// <summary>
        /// A measurement is whatever shapes remain on the track layer, which OnDragEnded leaves in
        /// place in Measure mode.
        /// </summary>
        private bool ClearMeasurementCommandsCanExecute => TrackOverlay.TrackShapeLayer.InternalFeatures.Any();
        private bool SelectionCommandsCanExecute => HasSelectedFeatures;
        private bool ZoomToSelectedFeaturesCommandCanExecute => HasSelectedFeatures;
        public FeatureCollection DrawnFeatures
        {
            get { return _drawnFeatures; }

            set
            {
                if (Equals(value, _drawnFeatures))
                {
                    return;
                }

                _drawnFeatures = value;
                RaisePropertyChanged(nameof(DrawnFeatures));
            }
        }

        public DrawShape DrawShape
        {
            get { return _drawShape; }

            set
            {
                // The old vector type is read before the field changes so the check below can tell
                // whether the geometry kind changed: Polygon to Rectangle keeps the drawing since
                // both are Area, while Polygon to Polyline clears it.
                var oldType = DrawnVectorType;
                if (value == _drawShape)
                {
                    return;
                }

                _drawShape = value;
                RaisePropertyChanged(nameof(DrawShape));

                // Outside Draw mode only the stored shape changes; the track mode is applied later
                // when ChangeInteractionMode enters Draw and reads DrawShape.
                if (InteractionMode != InteractionMode.Draw)
                {
                    return;
                }

                ChangeTrackShape(_drawShape);

                if (oldType != DrawnVectorType)
                {
                    ClearDrawing();
                }
            }
        }

        public bool HasAreaLayer
        {
            get { return _hasAreaLayer; }

            set
            {
                if (value == _hasAreaLayer)
                {
                    return;
                }

                _hasAreaLayer = value;
                RaisePropertyChanged(nameof(HasAreaLayer));
            }
        }

        public FeatureCollection HighlightedFeatures
        {
            get { return _highlightedFeatures; }

            internal set
            {
                if (Equals(value, _highlightedFeatures))
                {
                    return;
                }

                _highlightedFeatures = value;
                RaisePropertyChanged(nameof(HighlightedFeatures));
            }
        }

        public InteractionMode InteractionMode
        {
            get { return _interactionMode; }

            set
            {
                // There is no equality check, so setting the same mode again still runs
                // ChangeInteractionMode, which clears drawing and selection and rebuilds the track
                // overlay; RefreshMap depends on this.
                _oldIInteractionMode = _interactionMode;
                _interactionMode = value;
                RaisePropertyChanged(nameof(InteractionMode));
                ChangeInteractionMode(_interactionMode, _oldIInteractionMode);

                // The measurement text is kept only while in Measure mode and is emptied on any
                // switch to another mode.
                if (_interactionMode != InteractionMode.Measure)
                {
                    MeasurementAmount = string.Empty;
                }
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }

            set
            {
                if (value == _isBusy)
                {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Gets or sets the LastMouseClickPosition.
        /// </summary>
        /// <value>
        /// The LastMouseClickPosition.
        /// </value>
        public PointShape LastMouseClickPosition
        {
            get { return _lastMouseClickPosition; }

            set
            {
                // Reference comparison, so a new PointShape at the same coordinates still counts
                // as a change and is stored and announced.
                if (ReferenceEquals(value, _lastMouseClickPosition))
                {
                    return;
                }

                _lastMouseClickPosition = value;
                // A Find instance also stores each click in
                // CacheStorage.MainWindowMapLastMouseClickPosition.
                if (InstanceType == MapControlInstanceType.Find)
                {
                    CacheStorage.MainWindowMapLastMouseClickPosition = value;
                }

                RaisePropertyChanged(nameof(LastMouseClickPosition));
            }
        }

        public string MeasurementAmount
        {
            get { return _measurementAmount; }

            set
            {
                if (value == _measurementAmount)
                {
                    return;
                }

                _measurementAmount = value;
                RaisePropertyChanged(nameof(MeasurementAmount));
            }
        }

        public MeasureShape MeasureShape
        {
            get { return _measureShape; }

            set
            {
                if (value == _measureShape)
                {
                    return;
                }

                _measureShape = value;
                RaisePropertyChanged(nameof(MeasureShape));
                // Changing the measure shape sets the track mode at once, whatever the current
                // interaction mode is.
                ChangeTrackShape(_measureShape);
            }
        }

        public PrivoraPoint MouseWorldPositionGrid
        {
            get { return _mouseWorldPositionGrid; }

            set
            {
                // OnMouseMove creates new points on each move that passes its projection check, so
                // this reference check raises PropertyChanged on each such move.
                if (ReferenceEquals(value, _mouseWorldPositionGrid))
                {
                    return;
                }

                _mouseWorldPositionGrid = value;
                RaisePropertyChanged(nameof(MouseWorldPositionGrid));
            }
        }

        public PrivoraPoint MouseWorldPositionLatLong
        {
            get { return _mouseWorldPositionLatLon; }

            set
            {
                if (ReferenceEquals(value, _mouseWorldPositionLatLon))
                {
                    return;
                }

                _mouseWorldPositionLatLon = value;
                RaisePropertyChanged(nameof(MouseWorldPositionLatLong));
            }
        }

        public int Projection
        {
            get => (int)GetValue(ProjectionProperty);
            set => SetValue(ProjectionProperty, value);
        }

        public double Scale
        {
            get { return _scale; }

            set
            {
                // Both scale handlers round to whole units first, so changes smaller than the
                // rounding step raise nothing; 24999.6 and 25000.4 both store 25000.
                if (value.Equals(_scale))
                {
                    return;
                }

                _scale = value;
                RaisePropertyChanged(nameof(Scale));
            }
        }

        public FeatureCollection SelectedFeatures
        {
            get { return _selectedFeatures; }

            internal set
            {
                if (Equals(value, _selectedFeatures))
                {
                    return;
                }

                _selectedFeatures = value;
                RaisePropertyChanged(nameof(SelectedFeatures));
            }
        }

        /// <summary>
        /// PT Map only allows selections on one feature layer at a time
        /// This property holds which mapVisual is being selected against.
        /// </summary>
        public IMapVisual SelectedMapVisual
        {
            get => (IMapVisual)GetValue(SelectedMapVisualProperty);
            set => SetValue(SelectedMapVisualProperty, value);
        }

        public string SelectionVisibilityText
        {
            get { return _selectionVisibilityText; }

            set
            {
                if (value == _selectionVisibilityText)
                {
                    return;
                }

                _selectionVisibilityText = value;
                RaisePropertyChanged(nameof(SelectionVisibilityText));
            }
        }
        public SelectMode SelectMode
        {
            get { return _selectMode; }

            set
            {
                if (value == _selectMode)
                {
                    return;
                }

                _selectMode = value;
                RaisePropertyChanged(nameof(SelectMode));
            }
        }
        public SelectShape SelectShape
        {
            get { return _selectShape; }

            set
            {
                if (value == _selectShape)
                {
                    return;
                }

                _selectShape = value;
                RaisePropertyChanged(nameof(SelectShape));
                // Changing the select shape sets the track mode at once, and inside
                // ChangeTrackShape any shape other than Single turns ShowPopup off.
                ChangeTrackShape(_selectShape);
            }
        }

        public bool ShowPopup
        {
            get
            {
                return _showPopup;
            }

            set
            {
                if (value == _showPopup)
                {
                    return;
                }

                _showPopup = value;
                // Turning the popup on forces single-click selection; the ChangeTrackShape this
                // triggers sees Single and leaves ShowPopup alone, so the two setters do not call
                // each other in a loop.
                if (value)
                {
                    SelectShape = SelectShape.Single;
                }

                RaisePropertyChanged(nameof(ShowPopup));
            }
        }

        public ViewMode ViewMode
        {
            get => (ViewMode)GetValue(ViewModeProperty);
            set => SetValue(ViewModeProperty, value);
        }

        #endregion

        #region Methods

        protected override void OnCurrentExtentChanged(CurrentExtentChangedMapViewEventArgs e)
        {
            base.OnCurrentExtentChanged(e);
            // Both handlers store the rounded scale; after an extent change the control's current
            // scale is read, after a scale change the event's new scale.
            Scale = Math.Round(CurrentScale, 0);
        }

        protected override void OnCurrentScaleChanged(CurrentScaleChangedMapViewEventArgs e)
        {
            base.OnCurrentScaleChanged(e);
            Scale = Math.Round(e.NewScale, 0);
        }

        protected override void OnMapClick(MapClickMapViewEventArgs e)
        {
            base.OnMapClick(e);
            // The click is kept in world coordinates; Single and Boundary selection, markup points
            // and closest-feature selection read it later.
            LastMouseClickPosition = e.WorldLocation;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // The button is recorded so SelectFeatures can ignore tracks made with the non-primary
            // button.
            LastMouseClickButton = MapMouseButton.Left;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var mouseLocation = e.GetPosition(this);
            var eventLocation = ToWorldCoordinate(mouseLocation);
            // The pointer is converted to map world units, which are the WMS projection while a
            // background is shown and the data projection otherwise.
            var currentMousePosition = new PrivoraPoint(eventLocation.X, eventLocation.Y);
            if (Projection == 0)
            {
                return;
            }
            // With a background, the world position is projected both to EPSG 4326 for the
            // latitude and longitude readout and back to the data projection for the grid readout;
            // without one it is already in the data projection and only the 4326 conversion is
            // needed.
            PrivoraPoint latLongPoint;
            if (ProjectionArgs.BackgroundEnabled)
            {
                latLongPoint = currentMousePosition.Project(
                      new ProjectionArgs(ProjectionDefinitions.WmsProjectionId, 4326));
                currentMousePosition = currentMousePosition.Project(
                     new ProjectionArgs(ProjectionDefinitions.WmsProjectionId, Projection));
            }
            else
            {
                latLongPoint = currentMousePosition.Project(
                    new ProjectionArgs(Projection, 4326));
            }
            // Grid coordinates are shown to 2 decimals and latitude and longitude to 6, e.g.
            // 531234.5678 becomes 531234.57 and -0.1234567 becomes -0.123457.
            MouseWorldPositionGrid = new PrivoraPoint(Math.Round(currentMousePosition.XCoord, 2), Math.Round(currentMousePosition.YCoord, 2));
            MouseWorldPositionLatLong = new PrivoraPoint(Math.Round(latLongPoint.XCoord, 6), Math.Round(latLongPoint.YCoord, 6));
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            LastMouseClickButton = MapMouseButton.Right;
        }

        /// <summary>
        /// This will call from transform mode to create a new transform
        /// </summary>
        public void ActivateDrawingMode()
        {
            // The selection is captured before InteractionMode changes because the mode change
            // runs ClearSelection, which assigns a new empty SelectedFeatures; the old collection
            // object survives in selectedFeatures and its features in newShape.
            var newShape = SelectedFeatures.ToArray();
            var selectedFeatures = SelectedFeatures;
            InteractionMode = InteractionMode.Draw;
            // DrawShape is set before DrawnFeatures is assigned, so a ClearDrawing caused by the
            // shape change empties the previous drawn collection and not the features handed over
            // here.
            DrawShape = DrawShape.Polyline;
            DrawnFeatures = selectedFeatures;
            ClearSelection();
            // The copied shapes replace anything in the edit overlay and become editable shapes.
            EditOverlay.EditShapesLayer.InternalFeatures.Clear();
            foreach (var feature in newShape)
            {
                EditOverlay.EditShapesLayer.InternalFeatures.Add(feature);
            }
            Refresh(EditOverlay);
            Refresh();
        }

        /// <summary>
        /// Add a sector onto the overlay
        /// </summary>
        /// <param name="overlay">the overlay layer</param>
        /// <param name="sector">the sector</param>
        public void AddSector(LayerOverlay overlay, Sector sector)
        {
            // Each sector is initialised and gets its zoom level set from the style service before
            // its feature layer is added to the parent's overlay under the sector id.
            sector.Initialise(false);
            sector.FeatureLayer.ZoomLevelSet = _geoStyleService.GetZoomLevelSet(sector);
            overlay.Layers.Add(sector.Id, sector.FeatureLayer);
        }

        public void ChangeInteractionMode(InteractionMode mode, InteractionMode priMode)
        {
            // Leaving any mode other than Normal removes tracked shapes and highlights so nothing
            // from the old mode stays on screen.
            if (priMode != InteractionMode.Normal)
            {
                TrackOverlay.TrackShapeLayer.InternalFeatures.Clear();
                ClearHighlighted();
                Refresh(TrackOverlay);
            }

            // Every mode change, including to the same mode, discards drawn shapes, markers and
            // the current selection.
            ClearDrawing();
            ClearSelection();
            switch (mode)
            {
                case InteractionMode.Normal:
                    // Normal keeps the existing track overlay but stops it tracking, so mouse
                    // input goes to panning.
                    TrackOverlay.TrackMode = TrackMode.None;
                    Cursor = Cursors.ScrollAll;
                    break;
                case InteractionMode.Select:
                    // Select and Draw get a fresh TrackInteractiveOverlay; the -= before += keeps
                    // one OnDragEnded subscription on it.
                    TrackOverlay = new TrackInteractiveOverlay();
                    TrackOverlay.TrackEnded -= OnDragEnded;
                    TrackOverlay.TrackEnded += OnDragEnded;
                    Cursor = Cursors.Cross;
                    ChangeTrackShape(SelectShape);
                    break;
                case InteractionMode.Measure:
                    TrackOverlay.TrackShapeLayer.InternalFeatures.Clear();

                    // The measuring overlay is built from the map unit, the current background
                    // flag and the data projection, and it is rebuilt on each entry into Measure;
                    // its MeasurementChanged event feeds MeasurementAmount.
                    var measureLayer = new MeasureTrackInteractiveOverlay(MapUnit, ProjectionArgs.BackgroundEnabled, Projection);
                    measureLayer.MeasurementChanged -= OnMeasurementChanged;
                    measureLayer.MeasurementChanged += OnMeasurementChanged;

                    TrackOverlay = measureLayer;
                    TrackOverlay.TrackEnded -= OnDragEnded;
                    TrackOverlay.TrackEnded += OnDragEnded;
                    Cursor = Cursors.Cross;
                    ChangeTrackShape(MeasureShape);
                    break;
                case InteractionMode.Draw:
                    TrackOverlay = new TrackInteractiveOverlay();
                    TrackOverlay.TrackEnded -= OnDragEnded;
                    TrackOverlay.TrackEnded += OnDragEnded;
                    Cursor = Cursors.Pen;
                    ChangeTrackShape(DrawShape);
                    break;
                // TimetableEditor returns without setting a track mode or refreshing the track
                // overlay.
                case InteractionMode.TimetableEditor:
                    return;
                case InteractionMode.Print:
                    break;
                default:
                    // Any mode not listed throws ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }

            Refresh(TrackOverlay);
        }

        /// <summary>
        /// Method To Change the Scale Based on the Nearest Zoom Level
        /// This will Help to Render the Layers to the Nearest Scales.
        /// </summary>
        /// <param name="scale"></param>
        public void ChangeScaleBasedOnNearestZoomLevel(double scale)
        {
            // The nearest predefined zoom level is rewritten to the requested scale before
            // zooming, so the level set contains that exact scale when ZoomToScale runs.
            ChangeScaleOfNearestZoomLevel(scale);
            ZoomToScale(scale);
            Refresh();
        }

        private void ChangeScaleOfNearestZoomLevel(double scale)
        {
            // Cached tiles for all layers are dropped because a zoom level's scale is about to
            // change.
            MapCache.RemoveCache(Layers);

            var zoomLevels = GetAllZoomLevels();

            // Each level is paired with its distance to the requested scale and the first level
            // with the smallest distance is rewritten: for levels 5000, 10000 and 20000 and a
            // scale of 12000, the distances are 7000, 2000 and 8000, so the 10000 level becomes
            // 12000.
            var scaleDiff = zoomLevels.Select(x => new { ZoomLevel = x, diff = Math.Abs(x.Scale - scale) }).ToList();

            var zl = scaleDiff.First(x => x.diff.Equals(scaleDiff.Select(y => y.diff).Min()));

            zl.ZoomLevel.Scale = scale;
        }

        public void ClearDrawing()
        {
            // Edit shapes and markers are cleared and their overlays refreshed; DrawnFeatures is
            // then cleared in place, so any holder of the same collection also sees it empty.
            if (EditOverlay.EditShapesLayer.InternalFeatures != null)
            {
                EditOverlay.EditShapesLayer.InternalFeatures.Clear();
                Refresh(EditOverlay);
            }

            if (Overlays.Contains(MarkerOverlayId))
            {
                ((SimpleMarkerOverlay)Overlays[MarkerOverlayId]).Markers.Clear();
                Refresh(Overlays[MarkerOverlayId]);
            }

            DrawnFeatures.Clear();
        }

        public void ClearHighlighted()
        {
            // A null collection means there is nothing to clear; otherwise the features are
            // cleared in place and the highlight overlay is taken off the map until
            // RefreshHighlight adds it back.
            if (HighlightedFeatures == null)
            {
                return;
            }

            HighlightedFeatures.Clear();

            if (Overlays.Contains(HighlightOverlayId))
            {
                Overlays.Remove(HighlightOverlayId);
            }
        }

        /// <summary>
        /// This method Clears the Marker from the Map
        /// </summary>
        public void ClearMarkers()
        {
            // InitiateMarker creates and adds the marker overlay when it is not there yet, so this
            // can leave an empty marker overlay on the map; no refresh is requested.
            var marker = InitiateMarker();
            marker.Markers.Clear();
        }

        /// <summary>
        /// This Method Clear Map Markers
        /// and Creates a new Marker in a Particular Position
        /// </summary>
        public void ClearMarkersAndDrawSingleMarkerPoint(double x, double y)
        {
            var marker = InitiateMarker();
            marker.Markers.Clear();

            // The single marker has no label content, so UpdateDrawnFeatures does not turn it into
            // a drawn feature.
            var markupMarker = GetMarker(x, y);
            marker.Markers.Add(markupMarker);
            Refresh(Overlays[MarkerOverlayId]);
        }

        public void ClearMeasurement()
        {
            // Removes the measured shapes; MeasurementAmount keeps its last text until the mode
            // changes or a new measurement arrives.
            TrackOverlay.TrackShapeLayer.InternalFeatures.Clear();
            Refresh(TrackOverlay);
        }

        public void ClearSelection()
        {
            if (SelectedFeatures == null)
            {
                return;
            }

            // A new collection is assigned instead of clearing the old one, so code that kept the
            // previous collection, as ActivateDrawingMode does, still sees its features.
            SelectedFeatures = new FeatureCollection();

            if (Overlays.Contains(SelectionOverlayId))
            {
                Overlays.Remove(SelectionOverlayId);
            }

            ClearHighlighted();
        }

        public LayerOverlay CreateLayerOverlay(IMapVisual visual)
        {
            // Each overlay gets a tile cache from MapCache keyed by the visual's id and takes that
            // id as its name; the progress and drawn handlers use the name to find the matching
            // layer or sector.
            var overlay = new LayerOverlay { TileCache = (RasterTileCache)MapCache.CacheInitiate(visual.Id), Name = visual.Id };
            CoupleOverlay(overlay);
            overlay.IsVisible = visual.IsVisible;

            return overlay;
        }

        public bool HasDrawingLayer()
        {
            // && binds tighter than ||, so this is true when the edit overlay has shapes, or when
            // the marker overlay exists and has markers.
            return EditOverlay != null && EditOverlay.EditShapesLayer.InternalFeatures.Any() ||
                    Overlays.Contains(MarkerOverlayId) && ((SimpleMarkerOverlay)Overlays[MarkerOverlayId]).Markers.Any();
        }

        public void HighlightFeatures(IEnumerable<string> featureIds)
        {
            // Highlights only come from the current selection: ids not found in SelectedFeatures
            // are ignored, and the selection's columns are reused.
            HighlightedFeatures.Clear();

            var newFeatures = SelectedFeatures.Where(f => featureIds.Contains(f.Id)).ToList();
            HighlightedFeatures.AddFeatures(newFeatures);
            HighlightedFeatures.Columns = SelectedFeatures.Columns;
            RefreshHighlight();
        }

        /// <summary>
        /// Rebuilds all layer overlays to be applied to the map view.
        /// </summary>
        public void RedrawAllLayers()
        {
            // Does nothing before a collection is bound; otherwise each source overlay is rebuilt
            // in collection order and the map refreshed once at the end.
            if (Layers == null)
            {
                return;
            }

            foreach (var source in Layers)
            {
                RedrawSource(source);
            }

            Refresh();
        }

        /// <summary>
        /// Rebuilds a <see cref="LayerOverlay"/> for a <see cref="VectorSource"/> and adds it to the map.
        /// </summary>
        public void RedrawSource(IMapVisual source)
        {
            // Only sources that already have an overlay are rebuilt; any other source is ignored.
            if (!Overlays.Contains(source.Id))
            {
                return;
            }

            // The old overlay is closed, disposed and removed and its tile cache dropped before a
            // new overlay is made under the same id; the new one is appended, so its position in
            // Overlays can change.
            var overlay = (LayerOverlay)GetOverlay(source.Id);
            CloseOverlay(overlay);
            MapCache.RemoveCache(source);

            overlay = CreateLayerOverlay(source);
            Overlays.Add(source.Id, overlay);

            if (source is VectorSource vectorSource)
            {
                // The vector source is re-initialised, then either each sector gets its own layer
                // in the overlay or the source's single feature layer is added with its style.
                vectorSource.Initialise();

                if (source is IFilterable filterable && filterable.HasSectors)
                {
                    overlay.Layers.Clear();
                    foreach (var sector in filterable.Sectors)
                    {
                        AddSector(overlay, sector);
                    }
                }
                else
                {
                    vectorSource.FeatureLayer.ZoomLevelSet = _geoStyleService.GetZoomLevelSet(vectorSource);
                    overlay.Layers.Add(vectorSource.Id, vectorSource.FeatureLayer);
                }
            }

            Refresh(overlay);
        }

        public void Refresh(string id)
        {
            // Ids with no overlay are ignored.
            var overlay = GetOverlay(id);
            if (overlay != null)
            {
                Refresh(overlay);
            }
        }

        public void RefreshHighlight()
        {
            // The highlight overlay is added on demand because ClearHighlighted removes it; its
            // layers are rebuilt from HighlightedFeatures on every call.
            if (Overlays.Contains(HighlightOverlayId) == false)
            {
                Overlays.Add(HighlightOverlayId, _highlightOverlay);
            }
            _highlightOverlay.Layers.Clear();
            if (HasHighlightedFeatures)
            {
                // Highlights draw in red using the settings-based point style from GetLayerStyle;
                // the index is built before the layer is added.
                var highlightLayer = new InMemoryFeatureLayer(HighlightedFeatures.Columns, HighlightedFeatures)
                {
                    DrawingQuality = DrawingQuality.HighSpeed,
                    ZoomLevelSet = GetLayerStyle(GeoColors.Red)
                };
                highlightLayer.BuildIndex();
                _highlightOverlay.Layers.Add(highlightLayer);
                // The highlight overlay is moved above all overlays present at the time of the
                // call.
                Overlays.MoveToTop(_highlightOverlay);
            }
            Refresh(_highlightOverlay);
        }

        public async Task RefreshSelection()
        {
            // The highlight is cleared and its overlay re-added empty first, so a highlight from
            // an earlier selection never outlives it.
            ClearHighlighted();
            RefreshHighlight();
            if (Overlays.Contains(SelectionOverlayId))
            {
                Overlays.Remove(SelectionOverlayId);
            }

            // The selection overlay is removed and emptied on every call and added back only when
            // something is selected, so an empty selection leaves no selection overlay on the map.
            _selectionOverlay.Layers.Clear();
            if (HasSelectedFeatures)
            {
                var selectionLayer = new InMemoryFeatureLayer(
                    SelectedFeatures.Columns,
                    SelectedFeatures)
                {
                    DrawingQuality = DrawingQuality.HighSpeed,
                    ZoomLevelSet =
                        GetLayerStyle(GeoColorConverter.FromColorString(Settings.Default.SelectionColor))
                };
                // Index building runs on a pool thread; the lines after the await continue on the
                // caller's synchronisation context, which is the UI thread when called from UI
                // code.
                await Task.Run(() => selectionLayer.BuildIndex());

                _selectionOverlay.Layers.Add(selectionLayer);
                Overlays.Add(SelectionOverlayId, _selectionOverlay);
                Overlays.MoveToTop(_selectionOverlay);
                Refresh(_selectionOverlay);
            }
        }

        /// <summary>
        /// Finds a layer with a matching ID and redraws it
        /// </summary>
        /// <param name="layerId"></param>
        public void RefreshSource(string layerId)
        {
            // SingleOrDefault throws when two layers share the id, and a missing id does nothing.
            var vectorSource = Layers.SingleOrDefault(x => x.Id == layerId);
            if (vectorSource != null)
            {
                if (vectorSource is IFilterable filterableVectorSource)
                {
                    if (filterableVectorSource.HasSectors)
                    {
                        // Sectors are disposed first; RedrawSource then re-initialises the source
                        // and rebuilds a layer for each sector.
                        foreach (var sector in filterableVectorSource.Sectors)
                        {
                            sector.Dispose();
                        }
                    }
                }

                RedrawSource(vectorSource);
            }
        }

        public void RefreshSource(IDataSource source)
        {
            RedrawSource(source);
            // Without the WMS background overlay nothing more is needed; with it, the vector
            // sources are set to the current projection again and the background is moved back
            // under them.
            if (!Overlays.Contains("WMSMapsOverlay"))
            {
                return;
            }

            MapControlWmsHelper.ApplyProjectionToVectorSources(this, Projection);
            MapControlWmsHelper.MoveWMSToBottom(this);
        }

        public void RemoveLayersSubscriptions()
        {
            if (Layers == null)
            {
                return;
            }

            // Unsubscribing before UpdateLayers subscribes means repeated calls leave one handler
            // per event; it detaches only from the collection currently held in Layers.
            Layers.CollectionChanged -= SourceCollectionChanged;
            Layers.ItemsChanged -= SourceCollectionItemsChanged;
        }

        public void Reset()
        {
            // All overlays are removed, including the selection, highlight and marker overlays,
            // and a redraw is requested.
            Overlays.Clear();
            RequestRefresh();
        }

        public FeatureCollection Select(PointShape position)
        {
            // With no selection source there is nothing to query; the message asks the user to
            // pick the parent layer.
            if (_selectionSource == null)
            {
                throw new CoreGenericException("Please select the parent layer instead of the sub-layer and try again.", Edition.Standard, null, true);
            }

            // A null click position selects nothing and returns null, not an empty collection.
            if (position == null)
            {
                return null;
            }

            var newFeatures = new FeatureCollection();
            var selectionLayer = _selectionSource.FeatureLayer;

            // Whether the source was closed is noted before anything opens it, so the finally
            // block only closes what this call opened; a retry runs while this call still holds
            // the layer open, so closing is left to this outer call.
            var wasClosed = selectionLayer.FeatureSource.IsOpen == false;

            if (selectionLayer.FeatureSource.Projection != null)
            {
                // A projected source needs its projection converter open before querying; it is
                // opened here and not closed again.
                if (selectionLayer.FeatureSource.ProjectionConverter?.IsOpen == false)
                {
                    selectionLayer.FeatureSource.ProjectionConverter.Open();
                }
            }

            try
            {
                if (wasClosed)
                {
                    selectionLayer.Open();
                }

                var columns = selectionLayer.QueryTools.GetColumns();

                // Remove the geometry column
                if (_selectionSource is SQLServerVectorSource sqlServerVectorSource)
                {
                    var geomColumn = columns.FirstOrDefault(c => c.ColumnName == sqlServerVectorSource.GeometryColumnName);
                    if (geomColumn != null)
                    {
                        columns.Remove(geomColumn);
                    }
                }

                // Only the single nearest feature within a 20-pixel search radius of the click is
                // returned, with the remaining columns as attributes.
                var features = GetNearestFeatureToPoint(selectionLayer, position, columns.Select(f => f.ColumnName));

                newFeatures = new FeatureCollection(features, columns);
            }
            catch (Exception ex)
            {
                // When the innermost error is the overlapping-edges geometry error, the whole
                // query runs again once. Any other error is wrapped.
                if (IsSqlTypeGeometryException(ex) && !_isRetryingSelect)
                {
                    // The retry's result, or its wrapped error, replaces this call's result.
                    return RetrySelectOnce(() => Select(position));
                }

                throw new CoreGenericException(ex.Message, Edition.Standard, ex, false);
            }
            finally
            {
                if (wasClosed)
                {
                    selectionLayer.CloseWms();
                }
            }

            return newFeatures;
        }

        /// <summary>
        /// The search radius is the ground distance of a 20 by 20 pixel diagonal at the current
        /// scale: the click goes to screen space, is offset 20 pixels in x and y, and both points
        /// are converted back to world units. At 1 metre per pixel the radius is about 28.3 metres.
        /// </summary>
        private Collection<Feature> GetNearestFeatureToPoint(FeatureLayer featureLayer, PointShape position, IEnumerable<string> columnsNames)
        {
            var screenPosition = ToScreenCoordinate(position);
            var startPoint = ToWorldCoordinate(new System.Windows.Point(screenPosition.X, screenPosition.Y));
            var endPoint = ToWorldCoordinate(new System.Windows.Point(screenPosition.X + 20, screenPosition.Y + 20));
            var searchRadius = startPoint.GetDistanceTo(endPoint, GeographyUnit.Meter, DistanceUnit.Meter);

            // At most one feature is returned, and only features within searchRadius metres
            // qualify.
            return featureLayer.QueryTools.GetFeaturesNearestTo(position, GeographyUnit.Meter, 1, columnsNames, searchRadius, DistanceUnit.Meter);
        }

        /// <summary>
        /// Runs a selection again after the overlapping-edges geometry error; a second error in
        /// that run is not retried.
        /// </summary>
        private static FeatureCollection RetrySelectOnce(Func<FeatureCollection> select)
        {
            // The flag is raised before the retry and cleared in finally, so it is cleared even
            // when the retry throws; a second overlapping-edges error during the retry is wrapped
            // instead of retried.
            _isRetryingSelect = true;
            try
            {
                return select();
            }
            finally
            {
                _isRetryingSelect = false;
            }
        }

        public FeatureCollection Select(Feature[] shapeFeatures)
        {
            if (_selectionSource == null)
            {
                throw new CoreGenericException("Please select the parent layer instead of the sub-layer and try again.", Edition.Standard, null, true);
            }

            var newFeatures = new FeatureCollection();
            foreach (var shapeFeature in shapeFeatures)
            {
                // The layer is opened per shape if it was closed and closed again after that
                // shape.
                var selectionLayer = _selectionSource.FeatureLayer;
                var wasClosed = selectionLayer.FeatureSource.IsOpen == false;
                if (wasClosed)
                {
                    selectionLayer.Open();
                }

                if (selectionLayer.FeatureSource.Projection != null)
                {
                    if (selectionLayer.FeatureSource.ProjectionConverter?.IsOpen == false)
                    {
                        selectionLayer.FeatureSource.ProjectionConverter.Open();
                    }
                }

                try
                {
                    // Columns are fixed from the first shape's query; for SQL Server sources the
                    // geometry column is left out, the same rule single-click selection applies.
                    if (newFeatures.Columns == null)
                    {
                        newFeatures.Columns = _selectionSource is SQLServerVectorSource sqlServerVectorSource
                            ? new Collection<FeatureSourceColumn>(
                                selectionLayer.QueryTools.GetColumns()
                                    .Where(c => c.ColumnName != sqlServerVectorSource.GeometryColumnName)
                                    .ToList())
                            : selectionLayer.QueryTools.GetColumns();
                    }

                    Collection<Feature> features = null;
                    // Only Inside and Intersecting run a query; any other SelectMode leaves
                    // features null and the shape adds nothing.
                    switch (SelectMode)
                    {
                        case SelectMode.Inside:
                            features = selectionLayer.QueryTools.GetFeaturesWithin(shapeFeature, ReturningColumnsType.AllColumns);
                            break;
                        case SelectMode.Intersecting:
                            features = selectionLayer.QueryTools.GetFeaturesIntersecting(shapeFeature, ReturningColumnsType.AllColumns);
                            break;
                    }

                    if (features != null && features.Any())
                    {
                        // If the first id parses as an int, results are sorted numerically, so ids
                        // 10, 9 and 2 come out as 2, 9, 10 instead of string order 10, 2, 9.
                        var isIdNumeric = int.TryParse(features[0].Id, out _);
                        newFeatures.AddFeatures(isIdNumeric ? features.OrderBy(f => int.Parse(f.Id)) : features);
                    }
                }
                catch (Exception ex)
                {
                    if (IsSqlTypeGeometryException(ex) && !_isRetryingSelect)
                    {
                        // The retry starts again from the first shape with a fresh collection, so
                        // features gathered before the error are not carried into the returned
                        // result.
                        return RetrySelectOnce(() => Select(shapeFeatures));
                    }

                    throw new CoreGenericException(ex.Message, Edition.Standard, ex, false);
                }
                finally
                {
                    if (wasClosed)
                    {
                        selectionLayer.CloseWms();
                    }
                }
            }

            return newFeatures;
        }

        public FeatureCollection Select(PointShape position, FeatureLayer boundaryLayer)
        {
            // A null area layer, which is what TopMostAreaLayer holds when no Area source exists,
            // yields an empty selection.
            if (boundaryLayer == null)
            {
                return new FeatureCollection();
            }

            var wasClosed = boundaryLayer.FeatureSource.IsOpen == false;

            if (boundaryLayer.FeatureSource.Projection != null)
            {
                if (boundaryLayer.FeatureSource.ProjectionConverter?.IsOpen == false)
                {
                    boundaryLayer.FeatureSource.ProjectionConverter.Open();
                }
            }

            try
            {
                if (wasClosed)
                {
                    boundaryLayer.Open();
                }

                // The single area feature nearest the click is fetched without attributes; its
                // shape then drives an ordinary shape selection on the selection source, so
                // Boundary selects what lies inside or crosses that area according to SelectMode.
                var features = boundaryLayer.QueryTools.GetFeaturesNearestTo(position, MapUnit, 1, ReturningColumnsType.NoColumns);

                return Select(features.ToArray());
            }
            catch (Exception ex)
            {
                if (IsSqlTypeGeometryException(ex) && !_isRetryingSelect)
                {
                    return RetrySelectOnce(() => Select(position, boundaryLayer));
                }

                throw new CoreGenericException(ex.Message, Edition.Standard, ex, false);
            }
            finally
            {
                if (wasClosed)
                {
                    boundaryLayer.CloseWms();
                }
            }
        }

        public void SelectSingleClosestFeature()
        {
            SelectClosestFeature();
        }

        /// <summary>
        /// This Method is Used when we need to Highlight a Single Layer From
        /// Spitfire. It Highlights 
        /// </summary>
        /// <param name="spitfireExtension"></param>
        public void SelectSingleClosestFeature(SpitfireExtensions spitfireExtension)
        {
            // Selection is made at the last click position; the first selected feature must then
            // carry the key column for the requested extension.
            SelectClosestFeature();

            // Maps each extension to the column holding its key, e.g. Stop reads the StopId
            // column.
            Dictionary<SpitfireExtensions, string> map = new Dictionary<SpitfireExtensions, string>
            {
                { SpitfireExtensions.RoadFeature, "RoadFeatureId"},
                { SpitfireExtensions.Destination, "DestinationId"},
                { SpitfireExtensions.Origin, "OriginId"},
                { SpitfireExtensions.Stop, "StopId"},
            };

            // When no feature lies under the click, no message is sent.
            if (SelectedFeatures == null || !SelectedFeatures.Any())
            {
                return;
            }

            // A feature from a layer without the expected column stops with a message asking the
            // user to select the layer and try again.
            if (!SelectedFeatures.First().ColumnValues.ContainsKey(map[spitfireExtension]))
            {
                throw new CoreGenericException("Problem on Loading details, please select your layer and select again.", Edition.Standard, null, false);
            }

            var stopKey = SelectedFeatures.First().ColumnValues[map[spitfireExtension]];
            var stopArgs = new KeyValuePair<SpitfireExtensions, string>(spitfireExtension, stopKey);
            // The extension and key are published to listeners registered for this notification
            // text.
            AppMessager.Messenger.Send(new NotificationMessage<KeyValuePair<SpitfireExtensions, string>>(stopArgs, "SendSelectedFeatureToSpitfireDatabaseTabViewModel"));
        }

        public void SetSelectionSource(VectorSource vectorSource)
        {
            _selectionSource = vectorSource;
        }

        /// <summary>
        /// Toggles the background of the map control by adding OpenStreetMaps or any custom WMS
        /// </summary>
        /// <param name="obj"></param>
        public void ToggleBackground(NotificationMessage<bool> obj)
        {
            // ProjectionArgs.BackgroundEnabled is static state read by the mouse readout,
            // measurement and zoom-to-point, so it is set before anything else here.
            ProjectionArgs.BackgroundEnabled = obj.Content;

            // The background is removed first and added back only when enabling.
            var wmsHelper = new MapControlWmsHelper(this, Projection);
            wmsHelper.RemoveBackground();

            if (ProjectionArgs.BackgroundEnabled)
            {
                wmsHelper.AddBackground();
            }
            // With no overlays there is nothing to reproject or rescale.
            if (!Overlays.Any())
            {
                return;
            }

            // Turning on projects from the data projection to the WMS projection; turning off
            // projects the other way.
            var args = ProjectionArgs.BackgroundEnabled
                ? new ProjectionArgs(Projection, ProjectionDefinitions.WmsProjectionId)
                : new ProjectionArgs(ProjectionDefinitions.WmsProjectionId, Projection);

            wmsHelper.ApplyProjectionToVectorSources();
            wmsHelper.ProjectSelectionAndHighlight(args);
            OnWMSBackgroundChange?.Invoke(this, args);

            // On enabling, the ratio between the projected extent's scale and the current scale is
            // measured and kept; on disabling, the kept ratio is inverted to undo it, e.g. 1.25 on
            // the way in becomes 0.8 on the way out.
            if (ProjectionArgs.BackgroundEnabled)
            {
                _estimatedWMSMissmatchScale = GetMissmatchScaleWMS(args);
            }
            else
            {
                _estimatedWMSMissmatchScale = 1 / _estimatedWMSMissmatchScale;
            }

            // The centre of the reprojected extent and the corrected scale are applied together,
            // after the nearest zoom level has been rewritten to that scale.
            var center = CurrentExtent.Project(args).GetCenterPoint();
            var scale = _estimatedWMSMissmatchScale * CurrentScale;
            ChangeScaleOfNearestZoomLevel(scale);
            ZoomTo(center, scale);

            // Re-running the mode change rebuilds the track overlay, e.g. the measuring overlay
            // with the new background flag, and clears drawing and selection.
            ChangeInteractionMode(_interactionMode, _oldIInteractionMode);
        }

        /// <summary>
        /// Ratio used to keep the visible area similar when switching projections; it starts at 1
        /// and is only recomputed when a background is enabled.
        /// </summary>
        private double _estimatedWMSMissmatchScale = 1;

        /// <summary>
        /// Scale the current extent would have once projected, divided by the current scale: if the
        /// projected extent gives 50000 while the current scale is 40000, the result is 1.25.
        /// </summary>
        private double GetMissmatchScaleWMS(ProjectionArgs args)
        {
            var extent = CurrentExtent.Project(args);
            var newScale = ThinkGeo.Core.MapUtil.GetScale(MapUnit, extent, ActualWidth, ActualHeight);
            return newScale / CurrentScale;
        }

        public void UpdateDrawnFeatures()
        {
            // DrawnFeatures is rebuilt in place from what is on screen; edit shapes take
            // precedence, and markers are used only when there are no edit shapes.
            _drawnFeatures.Clear();
            if (EditOverlay.EditShapesLayer.InternalFeatures.Any())
            {
                _drawnFeatures.Columns = new Collection<FeatureSourceColumn>
                {
                    new FeatureSourceColumn(Settings.Default.IndexColumnName, "System.Integer", 8)
                };

                // Ids and index values count from 1 in overlay order, e.g. three shapes get ids 1,
                // 2 and 3; column values are stored as name:value strings.
                int i = 0;
                foreach (var f in EditOverlay.EditShapesLayer.InternalFeatures)
                {
                    i++;
                    _drawnFeatures.Add(
                        new Feature(
                            f.GetWellKnownBinary(),
                            i.ToString(CultureInfo.InvariantCulture),
                            new List<string>
                            {
                                Settings.Default.IndexColumnName + ":" + i.ToString(CultureInfo.InvariantCulture)
                            }));
                }
            }
            else if (SimpleMarkerOverlay != null && SimpleMarkerOverlay.Markers.Any())
            {
                _drawnFeatures.Columns = new Collection<FeatureSourceColumn>
                {
                    new FeatureSourceColumn(Settings.Default.IndexColumnName, "System.Integer", 8),
                    new FeatureSourceColumn("Label", "System.String", 50)
                };

                // The counter advances for markers without content too, so ids can skip: a
                // content-less first marker makes the next labelled marker id 2.
                int i = 0;
                foreach (var marker in SimpleMarkerOverlay.Markers)
                {
                    i++;

                    if (marker.Content != null)
                    {
                        // The label text is read from the first child of the marker's Grid, which
                        // ConvertToMarkupPoint creates as the TextBox.
                        _drawnFeatures.Add(
                            new Feature(
                                marker.Position.X,
                                marker.Position.Y,
                                i.ToString(CultureInfo.InvariantCulture),
                                new List<string>
                                {
                                    Settings.Default.IndexColumnName + ":" + i.ToString(CultureInfo.InvariantCulture),
                                    "Label:" + ((TextBox)((Grid)marker.Content).Children[0]).Text
                                }));
                    }
                }
            }

            RaisePropertyChanged("Features");
            RaisePropertyChanged(nameof(DrawnFeatures));
        }

        public void UpdateLayers()
        {
            // All overlays are cleared, including selection and highlight, before any source is
            // added.
            Overlays.Clear();
            if (Layers == null)
            {
                return;
            }

            foreach (var s in Layers)
            {
                AddSource(s);
            }

            // Old handlers are removed first so the current collection ends up with exactly one of
            // each.
            RemoveLayersSubscriptions();
            Layers.CollectionChanged += SourceCollectionChanged;
            Layers.ItemsChanged += SourceCollectionItemsChanged;
            // The scale line, switched off in Initiates, is enabled once a collection is bound.
            MapTools.ScaleLine.IsEnabled = true;

            if (Layers?.CurrentExtent == null)
            {
                return;
            }

            // The collection's stored extent, when present, becomes the view extent.
            CurrentExtent = Layers.CurrentExtent;
            Refresh();
        }

        public void VisibilityDrawing(bool isChecked)
        {
            // The marker overlay follows the edit overlay's visibility, so one switch shows or
            // hides every drawing.
            EditOverlay.IsVisible = isChecked;
            Refresh(EditOverlay);

            if (!Overlays.Contains(MarkerOverlayId))
            {
                return;
            }

            Overlays[MarkerOverlayId].IsVisible = EditOverlay.IsVisible;
            Refresh(Overlays[MarkerOverlayId]);
        }

        public void ZoomToExtent(RectangleShape extent)
        {
            // Runs synchronously on the UI thread, so it can be called from pool threads; the
            // extent is applied only once the control is loaded, while the refresh request is made
            // in any case.
            Dispatcher.Invoke(() =>
            {
                if (extent != null && IsLoaded)
                {
                    CurrentExtent = extent;
                }

                RequestRefresh();
            });
        }

        public void ZoomToSelection()
        {
            // An empty selection leaves the view unchanged; otherwise the union of the feature
            // bounding boxes is fitted to the control's width and height.
            if (SelectedFeatures.Count < 1)
            {
                return;
            }

            var shapes = new Collection<BaseShape>();

            foreach (var feature in SelectedFeatures)
            {
                shapes.Add(feature.GetBoundingBox());
            }

            var newExtent = MapUtil.GetDrawingExtent(MapUtil.GetBoundingBoxOfItems(shapes), (float)ActualWidth, (float)ActualHeight);
            ZoomToExtent(newExtent);
        }

        /// <summary>
        /// Lists the twenty levels of the current ZoomLevelSet in order; the scale-fitting code
        /// edits these level objects directly.
        /// </summary>
        protected virtual List<ThinkGeo.Core.ZoomLevel> GetAllZoomLevels()
        {
            var zoomLevels = new List<ThinkGeo.Core.ZoomLevel>
            {
                ZoomLevelSet.ZoomLevel01,
                ZoomLevelSet.ZoomLevel02,
                ZoomLevelSet.ZoomLevel03,
                ZoomLevelSet.ZoomLevel04,
                ZoomLevelSet.ZoomLevel05,
                ZoomLevelSet.ZoomLevel06,
                ZoomLevelSet.ZoomLevel07,
                ZoomLevelSet.ZoomLevel08,
                ZoomLevelSet.ZoomLevel09,
                ZoomLevelSet.ZoomLevel10,
                ZoomLevelSet.ZoomLevel11,
                ZoomLevelSet.ZoomLevel12,
                ZoomLevelSet.ZoomLevel13,
                ZoomLevelSet.ZoomLevel14,
                ZoomLevelSet.ZoomLevel15,
                ZoomLevelSet.ZoomLevel16,
                ZoomLevelSet.ZoomLevel17,
                ZoomLevelSet.ZoomLevel18,
                ZoomLevelSet.ZoomLevel19,
                ZoomLevelSet.ZoomLevel20
            };

            return zoomLevels;
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // The handler is copied first so a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static ZoomLevelSet GetLayerStyle(GeoColor color)
        {
            // Point size and symbol come from settings; a symbol name that is not a
            // PointSymbolType member makes Enum.Parse throw.
            float selectionPointSize = Settings.Default.SelectionPointSize;
            var pointSymbolType =
                (PointSymbolType)
                Enum.Parse(typeof(PointSymbolType), Settings.Default.SelectionPointShape);

            // Styles on ZoomLevel01 apply through Level20, so the colour is used at every zoom;
            // lines are 6 wide and areas filled with the colour.
            var zoomLevelStyle = new ZoomLevelSet
            {
                ZoomLevel01 =
                {
                    DefaultPointStyle =
                        PointStyle.CreateSimplePointStyle(
                            pointSymbolType,
                            color,
                            selectionPointSize),
                    DefaultLineStyle = LineStyle.CreateSimpleLineStyle(color, 6, false),
                    DefaultAreaStyle = AreaStyle.CreateSimpleAreaStyle(color),
                    ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20
                }
            };

            return zoomLevelStyle;
        }

        private static bool IsSqlTypeGeometryException(Exception ex)
        {
            // Only the innermost exception's message is tested for the overlapping-edges text.
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            return ex.Message.Contains("Not valid because of two overlapping edges in curve");
        }

        /// <summary>
        /// Bridges the static dependency property callback to the instance's UpdateLayers.
        /// </summary>
        private static void OnLayersPropertyChanged(
                                           DependencyObject d,
                                           DependencyPropertyChangedEventArgs e)
        {
            (d as MapControl)?.UpdateLayers();
        }

        private static void OnSelectedMapVisualPropertyChanged(
                    DependencyObject d,
                    DependencyPropertyChangedEventArgs e)
        {
            var mapControl = d as MapControl;
            if (mapControl == null)
            {
                return;
            }

            if (e.NewValue is VectorSource newVectorSource)
            {
                mapControl._selectionSource = newVectorSource;
            }
            else
            {
                // Reset the interaction mode to normal, so the selection isn't broken
                mapControl.InteractionMode = InteractionMode.Normal;
                mapControl._selectionSource = null;
            }

            // HasSelectionLayer is derived from _selectionSource, so its change notice is raised
            // here by hand.
            mapControl.RaisePropertyChanged(nameof(HasSelectionLayer));
        }

        private static bool ZoomToExtentCommandCanExecute(RectangleShape extent)
        {
            return extent != null;
        }

        private LayerOverlay AddSource(IDataSource source)
        {
            LayerOverlay overlay = null;
            // Stale tiles for the source are dropped before the overlay is built.
            MapCache.RemoveCache(source);

            if (source is VectorSource vectorSource)
            {
                // A source that already has a feature layer is not initialised again, unlike in
                // RedrawSource.
                if (vectorSource.FeatureLayer == null)
                {
                    vectorSource.Initialise();
                }

                overlay = CreateLayerOverlay(vectorSource);

                // Sectored sources get one overlay with a layer per sector; they keep the default
                // tile type and do not become the selection source.
                if (source is IFilterable filterable && filterable.HasSectors)
                {
                    Overlays.Add(vectorSource.Id, overlay);
                    foreach (var sector in filterable.Sectors)
                    {
                        AddSector(overlay, sector);
                    }
                }
                else
                {
                    vectorSource.FeatureLayer.ZoomLevelSet = _geoStyleService.GetZoomLevelSet(vectorSource);
                    overlay.Layers.Add(vectorSource.Id, vectorSource.FeatureLayer);
                    // Tiling sources draw as many tiles, others as a single image.
                    overlay.TileType = vectorSource.IsTiling ? TileType.MultiTile : TileType.SingleTile;
                    Overlays.Add(vectorSource.Id, overlay);
                    // Each plain vector source added becomes the selection source, so after
                    // UpdateLayers the last such source in the collection holds it.
                    _selectionSource = vectorSource;
                }
            }
            else if (source is RasterSource ds)
            {
                if (ds.NativeImageRasterLayers == null)
                {
                    ds.Initialise();
                }

                overlay = CreateLayerOverlay(ds);

                foreach (var layer in ds.NativeImageRasterLayers)
                {
                    overlay.Layers.Add(layer);
                }

                // Raster overlays go to index 0 so they draw under every vector overlay.
                Overlays.Insert(0, ds.Id, overlay);
            }

            return overlay;
        }

        private void ChangeTrackShape(SelectShape shape)
        {
            switch (shape)
            {
                case SelectShape.Rectangle:
                    TrackOverlay.TrackMode = TrackMode.Rectangle;
                    break;
                case SelectShape.Polygon:
                    TrackOverlay.TrackMode = TrackMode.Polygon;
                    break;
                case SelectShape.Polyline:
                    TrackOverlay.TrackMode = TrackMode.Line;
                    break;
                case SelectShape.Circle:
                    TrackOverlay.TrackMode = TrackMode.Circle;
                    break;
                case SelectShape.Ellipse:
                    TrackOverlay.TrackMode = TrackMode.Ellipse;
                    break;
                case SelectShape.Single:
                case SelectShape.Boundary:
                    TrackOverlay.TrackMode = TrackMode.Point;
                    break;
            }

            // This reads the SelectShape property, not the argument, so while the current shape is
            // Single the popup stays, and any other current shape turns it off.
            if (SelectShape != SelectShape.Single)
            {
                ShowPopup = false;
            }
        }

        private void ChangeTrackShape(DrawShape shape)
        {
            switch (shape)
            {
                case DrawShape.Rectangle:
                    TrackOverlay.TrackMode = TrackMode.Rectangle;
                    break;
                case DrawShape.Polygon:
                    TrackOverlay.TrackMode = TrackMode.Polygon;
                    break;
                case DrawShape.Polyline:
                    TrackOverlay.TrackMode = TrackMode.Line;
                    break;
                case DrawShape.Circle:
                    TrackOverlay.TrackMode = TrackMode.Circle;
                    break;
                case DrawShape.Ellipse:
                    TrackOverlay.TrackMode = TrackMode.Ellipse;
                    break;
                case DrawShape.Point:
                    TrackOverlay.TrackMode = TrackMode.Point;
                    break;
            }
        }

        private void ChangeTrackShape(MeasureShape shape)
        {
            switch (shape)
            {
                case MeasureShape.Rectangle:
                    TrackOverlay.TrackMode = TrackMode.Rectangle;
                    break;
                case MeasureShape.Polygon:
                    TrackOverlay.TrackMode = TrackMode.Polygon;
                    break;
                case MeasureShape.Polyline:
                    TrackOverlay.TrackMode = TrackMode.Line;
                    break;
                case MeasureShape.Circle:
                    TrackOverlay.TrackMode = TrackMode.Circle;
                    break;
                case MeasureShape.Ellipse:
                    TrackOverlay.TrackMode = TrackMode.Ellipse;
                    break;
            }
        }
        private void ChangeViewMode(ViewMode viewMode)
        {
            SetValue(ViewModeProperty, viewMode);
        }

        private void ChangeViewModeCommandExecute(ViewMode viewMode)
        {
            ChangeViewMode(viewMode);
        }

        /// <summary>
        /// Keeps in DrawingStack only ids of layers and sectors whose progress is strictly between
        /// 0 and 100; an id at 0 or 100 is removed, e.g. a layer that reached 100 drops out.
        /// </summary>
        private void CleanupDrawingStack()
        {
            // Get the ids of all the layers currently drawing
            var drawingIds = Layers
                .Where(l => l.DrawingProgress > 0 && l.DrawingProgress < 100)
                .Select(l => l.Id)
                .ToList();

            foreach (var filterableLayer in Layers.OfType<IFilterable>().Where(l => l is IFilterable))
            {
                drawingIds.AddRange(
                    filterableLayer.Sectors.Where(s => s.DrawingProgress > 0 && s.DrawingProgress < 100)
                        .Select(sector => sector.Id));
            }

            // Try and remove them from the stack
            DrawingStack.ToList()
                .Where(id => !drawingIds.Contains(id))
                .ToList()
                .ForEach(id => DrawingStack.Remove(id));
        }

        private void ClearDrawingCommandExecute()
        {
            ClearDrawing();
        }

        private void ClearDrawnAndSelectedFeatures(NotificationMessage notificationMessage)
        {
            // Handlers for plain NotificationMessage receive every such message and act only on
            // their own notification text.
            if (notificationMessage.Notification == "MapControlClearDrawnAndSelectedFeatures")
            {
                ClearDrawing();
                ClearSelection();
            }
        }

        private void ClearDrawnFeatures(NotificationMessage notificationMessage)
        {
            if (notificationMessage.Notification == "ClearDrawnFeatures")
            {
                ClearDrawing();
            }
        }

        private void ClearMeasurementCommandExecute()
        {
            ClearMeasurement();
        }

        private void ClearSelectionCommandExecute()
        {
            ClearSelection();
        }

        private void CloseOverlay(Overlay overlay)
        {
            // The overlay is closed and disposed before removal; null is ignored.
            if (overlay != null)
            {
                overlay.Close();
                overlay.Dispose();
                Overlays.Remove(overlay);
            }
        }

        private void ContentTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateDrawnFeatures();
        }

        private void ConvertToMarkupPoint()
        {
            // Nothing is placed without a recorded click.
            if (LastMouseClickPosition == null)
            {
                return;
            }

            SimpleMarkerOverlay markers;

            // The marker overlay is created on first use with dragging enabled, and dragging or
            // redrawing it rebuilds DrawnFeatures.
            if (!Overlays.Contains(MarkerOverlayId))
            {
                markers = new SimpleMarkerOverlay { DragMode = MarkerDragMode.Drag };
                markers.MarkerDragged += (s, args) => UpdateDrawnFeatures();

                markers.Drawing += (s, args) => UpdateDrawnFeatures();

                Overlays.Add(MarkerOverlayId, markers);
            }

            markers = (SimpleMarkerOverlay)Overlays[MarkerOverlayId];
            var marker = GetMarker(LastMouseClickPosition.X, LastMouseClickPosition.Y);

            // The Grid holds an editable label with a small white pointer; the negative top margin
            // lifts it 30 pixels. The TextBox must stay the first child because
            // UpdateDrawnFeatures reads it by index.
            var content = new Grid
            {
                Height = 25,
                Margin = new Thickness(0, -30, 0, 0),
                VerticalAlignment = VerticalAlignment.Top,
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    BlurRadius = 5,
                    ShadowDepth = 1
                }
            };

            TextBox txtNewText = new TextBox
            {
                BorderThickness = new Thickness(0),
                Background = System.Windows.Media.Brushes.White,
                Foreground = System.Windows.Media.Brushes.Black,
                Text = "label",
                VerticalAlignment = VerticalAlignment.Stretch,
                Margin = new Thickness(0, 0, 0, 5),
                FontSize = 10,
                MinHeight = 0,
                Padding = new Thickness(1),
                Height = 20,
                MinWidth = 20,
                MaxLength = 50,
                Focusable = true
            };

            var pointer = new System.Windows.Shapes.Polygon
            {
                Points = System.Windows.Media.PointCollection.Parse("0,0 3,5 6,0"),
                Fill = System.Windows.Media.Brushes.White,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(10, 0, 0, 0)
            };

            content.Children.Add(txtNewText);
            content.Children.Add(pointer);

            // The label box takes focus once loaded, and every edit rebuilds DrawnFeatures with
            // the new text.
            txtNewText.Loaded += (sender, args) =>
            {
                txtNewText.Focus();
            };
            txtNewText.TextChanged -= ContentTextChanged;
            txtNewText.TextChanged += ContentTextChanged;

            marker.Content = content;
            markers.Markers.Add(marker);

            Refresh(Overlays[MarkerOverlayId]);
        }

        private void CoupleOverlay(TileOverlay overlay)
        {
            // Removing before adding keeps one subscription each when the same overlay is coupled
            // twice.
            overlay.DrawTilesProgressChanged -= OverlayDrawTilesProgressChanged;
            overlay.DrawTilesProgressChanged += OverlayDrawTilesProgressChanged;

            overlay.Drawn -= Overlay_Drawn;
            overlay.Drawn += Overlay_Drawn;
        }

        private Overlay GetOverlay(string key)
        {
            if (!Overlays.Contains(key))
            {
                return null;
            }

            return Overlays[key];
        }

        private void HighlightFeaturesCommandExecute(System.Windows.Controls.SelectionChangedEventArgs args)
        {
            // Removed ids are applied before added ones, so an id in both lists of one event stays
            // highlighted.
            foreach (var removed in args.RemovedItems.OfType<Feature>())
            {
                _highlightedFeatureIds.Remove(removed.Id);
            }

            foreach (var added in args.AddedItems.OfType<Feature>())
            {
                _highlightedFeatureIds.Add(added.Id);
            }

            HighlightFeatures(_highlightedFeatureIds);
        }

        /// <summary>
        /// Get and Initiate the Simple Marker Overlay, for QuickMarkup
        /// </summary>
        /// <returns></returns>
        private SimpleMarkerOverlay InitiateMarker()
        {
            // Returns the existing marker overlay, or adds one wired the same way as in
            // ConvertToMarkupPoint.
            if (!Overlays.Contains(MarkerOverlayId))
            {
                var markers = new SimpleMarkerOverlay { DragMode = MarkerDragMode.Drag };
                markers.MarkerDragged += (s, args) => UpdateDrawnFeatures();

                markers.Drawing += (s, args) => UpdateDrawnFeatures();

                Overlays.Add(MarkerOverlayId, markers);
            }

            return (SimpleMarkerOverlay)Overlays[MarkerOverlayId]; ;
        }

        private void Initiates()
        {
            // disabled when it is built.
            MapTools.PanZoomBar.IsEnabled = false;
            MapTools.ScaleLine.IsEnabled = false;
            NorthArrow = new NorthArrow(this);
            SelectedFeatures = new FeatureCollection();
            HighlightedFeatures = new FeatureCollection();
            DrawnFeatures = new FeatureCollection();
            DrawingStack = new ObservableCollection<string>();
            SelectedLayers = new ObservableCollection<Layer>();
            // Map units are metres, which the selection radius and measurement depend on.
            MapUnit = GeographyUnit.Meter;

            Cursor = Cursors.ScrollAll;

            // The selection and highlight overlays are created once and reused; RefreshSelection
            // and RefreshHighlight add them to and remove them from Overlays.
            _selectionOverlay = new LayerOverlay { ImageFormat = RasterTileFormat.Png, TileType = TileType.SingleTile };
            _highlightOverlay = new LayerOverlay { ImageFormat = RasterTileFormat.Png, TileType = TileType.SingleTile };

            Loaded += OnLoaded;

            // In Map view every extent change is written back into the layer collection, which
            // UpdateLayers and OnLoaded restore later.
            CurrentExtentChanged += (s, e) =>
            {
                if (Layers != null && ViewMode == ViewMode.Map)
                {
                    Layers.CurrentExtent = e.NewExtent;
                }
            };

            DrawingStack.CollectionChanged += (s, e) => RaisePropertyChanged(nameof(IsDrawing));
        }

        private void MainWindowOnKeyDown(object sender, KeyEventArgs e)
        {
            if (InteractionMode != InteractionMode.Select)
            {
                return;
            }

            // Modifiers must match exactly: Ctrl+D clears the selection, any other key with Ctrl
            // shows the add cursor and Alt shows the remove cursor, matching SelectFeatures where
            // Ctrl adds and Alt deselects.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.D)
                {
                    ClearSelection();
                }
                else
                {
                    Cursor = MapEmbeddedResources.CrossPlus;
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.Alt)
            {
                Cursor = MapEmbeddedResources.CrossMinus;
            }
        }

        private void MainWindowOnKeyUp(object sender, KeyEventArgs e)
        {
            if (InteractionMode == InteractionMode.Select)
            {
                // Any key release in Select mode returns to the plain cross cursor.
                Cursor = MapEmbeddedResources.Cross;
            }
        }

        private void MoveSource(IMapVisual source, int newIndex)
        {
            // The WMS background sits at index 0, so target indexes shift by one when it exists,
            // e.g. moving to position 2 lands at overlay index 3; the background is then put back
            // at the bottom.
            var index = newIndex;
            if (Overlays.Contains("WMSMapsOverlay"))
            {
                index = newIndex + 1;
            }

            Overlays.MoveTo(((Collection<Overlay>)Overlays).IndexOf(Overlays[source.Id]), index);
            MapControlWmsHelper.MoveWMSToBottom(this);
            Refresh();
            Memory.ReEvaluateWorkingSet();
        }

        private async void OnDragEnded(object sender, TrackEndedTrackInteractiveOverlayEventArgs e)
        {
            // Shapes are copied before the track layer is cleared; outside Measure mode the
            // tracked shape is removed at once, while in Measure mode it stays as the visible
            // measurement.
            var features = TrackOverlay.TrackShapeLayer.InternalFeatures.ToArray();
            if (!features.Any())
            {
                return;
            }

            if (InteractionMode != InteractionMode.Measure)
            {
                TrackOverlay.TrackShapeLayer.InternalFeatures.Clear();
            }

            try
            {
                switch (InteractionMode)
                {
                    case InteractionMode.Select:
                        // Without a selection source the track is ignored.
                        if (HasSelectionLayer == false)
                        {
                            break;
                        }

                        // Map manipulation is off and the wait cursor shown while the selection
                        // query runs, and both are restored even if it throws.
                        IsManipulationEnabled = false;
                        Mouse.OverrideCursor = Cursors.Wait;
                        try
                        {
                            await SelectFeatures(features);
                        }
                        finally
                        {
                            Mouse.OverrideCursor = null;
                            IsManipulationEnabled = true;
                        }
                        break;
                    case InteractionMode.Draw:
                        // An empty edit overlay is replaced with a new one whose redraws rebuild
                        // DrawnFeatures.
                        if (EditOverlay.EditShapesLayer.InternalFeatures.Any() == false)
                        {
                            EditOverlay = new EditOverlay();
                            EditOverlay.Drawing += (s, args) => UpdateDrawnFeatures();
                        }

                        // Point drawing adds a labelled marker at the last click instead of an
                        // edit shape.
                        if (DrawShape == DrawShape.Point)
                        {
                            ConvertToMarkupPoint();
                            break;
                        }

                        // Control points are recalculated and both overlays refreshed for each
                        // added shape.
                        foreach (var feature in features)
                        {
                            EditOverlay.EditShapesLayer.InternalFeatures.Add(feature);
                            EditOverlay.CalculateAllControlPoints();
                            Refresh(new Overlay[] { EditOverlay, TrackOverlay });
                        }

                        break;
                    case InteractionMode.Normal:
                    case InteractionMode.Measure:
                    case InteractionMode.Print:
                        break;
                    // Any other mode, TimetableEditor included, throws
                    // ArgumentOutOfRangeException.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            finally
            {
                // The InvalidateRequerySuggested message is sent whether the handling succeeded or
                // threw.
                AppMessager.Messenger.Send(new NotificationMessage("InvalidateRequerySuggested"));
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            MapTools.Logo.Visibility = Visibility.Collapsed;

            // Location view shows the north arrow and scale line without the zoom bar; Map view
            // shows the zoom bar and restores the stored extent, falling back to the collection's
            // full extent.
            if (ViewMode == ViewMode.Location)
            {
                MapTools.PanZoomBar.IsEnabled = false;
                NorthArrow.IsVisible = true;
                MapTools.ScaleLine.IsEnabled = true;
            }
            else
            {
                MapTools.PanZoomBar.IsEnabled = true;
                NorthArrow.IsVisible = false;
                var extent = Layers?.CurrentExtent ?? Layers?.Extent;
                if (extent != null)
                {
                    CurrentExtent = extent;
                }
            }

            // Zoom levels are rebuilt from the configured scales before the first refresh.
            UpdateZoomStep(ApplicationLifeTimeService.CurrentSettings.ScaleSettings.Scales);
            Refresh();
        }

        private void OnMeasurementChanged(object sender, MeasurementChangedEventArgs args)
        {
            // The measurement is shown as a metric string.
            MeasurementAmount = args.ToMetricString();
        }

        private void Overlay_Drawn(object sender, DrawnOverlayEventArgs e)
        {
            if (Layers == null)
            {
                return;
            }

            // Finished ids are pruned before this overlay's own id is removed.
            CleanupDrawingStack();

            var overlay = sender as TileOverlay;
            if (overlay == null)
            {
                return;
            }

            string id = overlay.Name;
            if (DrawingStack.Contains(id))
            {
                DrawingStack.Remove(id);
            }

            // A top-level layer's progress is reset to 0; otherwise the first filterable layer
            // owning a sector with this id has every sector and itself reset.
            if (Layers.Any(l => l.Id == id))
            {
                Layers.First(l => l.Id == id).DrawingProgress = 0;
            }
            else
            {
                var filterable = Layers.Where(l => l is IFilterable);
                foreach (var layer in filterable)
                {
                    if (((IFilterable)layer).Sectors.All(s => s.Id != id))
                    {
                        continue;
                    }

                    foreach (var sector in ((IFilterable)layer).Sectors)
                    {
                        sector.DrawingProgress = 0;
                    }

                    layer.DrawingProgress = 0;
                    return;
                }
            }
        }

        private void OverlayDrawTilesProgressChanged(object sender, DrawTilesProgressChangedTileOverlayEventArgs e)
        {
            if (Layers == null)
            {
                return;
            }

            string id = ((TileOverlay)sender).Name;
            // An id joins DrawingStack on its first progress report and leaves in Overlay_Drawn or
            // CleanupDrawingStack.
            if (!DrawingStack.Contains(id))
            {
                DrawingStack.Add(id);
            }

            // Progress is stored on the matching layer; for a sector it is stored on the sector,
            // with the parent held at 0.
            if (Layers.Any(l => l.Id == id))
            {
                Layers.First(l => l.Id == id).DrawingProgress = e.ProgressPercentage;
            }
            else
            {
                var filterable = Layers.Where(l => l is IFilterable);
                foreach (var layer in filterable)
                {
                    if (((IFilterable)layer).Sectors.All(s => s.Id != id))
                    {
                        continue;
                    }

                    ((IFilterable)layer).Sectors.First(s => s.Id == id).DrawingProgress = e.ProgressPercentage;
                    layer.DrawingProgress = 0;
                    return;
                }
            }
        }

        private void RefreshActiveOverlay(NotificationMessage<string> notificationMessage)
        {
            if (notificationMessage.Notification != "MapControlRefreshActiveLayer")
            {
                return;
            }

            // check if the layer is still active
            if (Layers.Any(x => x.Id == notificationMessage.Content))
            {
                Refresh(notificationMessage.Content);
            }
        }

        private void RefreshMap(NotificationMessage obj)
        {
            if (obj.Notification != "RefreshMapControl")
            {
                return;
            }

            // Switching to Select and back runs ChangeInteractionMode twice, rebuilding the track
            // overlay and clearing drawing and selection, and leaves the same mode.
            var mode = InteractionMode;
            InteractionMode = InteractionMode.Select;
            InteractionMode = mode;
        }

        private void RefreshSelectedStopFeature(NotificationMessage<Feature> obj)
        {
            if (obj.Notification != "SelectSingleClosestFeature")
            {
                return;
            }

            var feature = obj.Content;
            // Columns are built from the feature's own column names so the selection layer carries
            // its attributes.
            var features = new FeatureCollection { feature };
            features.Columns = new Collection<FeatureSourceColumn>();
            foreach (var column in feature.ColumnValues)
            {
                features.Columns.Add(new FeatureSourceColumn(column.Key));
            }

            UpdateSelectedFeaturesAndRefresh(features);
        }

        private void RefreshZoom(IDataSource source, Overlay overlay)
        {
            // With one layer the view zooms to its extent; with exactly one overlay and a stored
            // extent it zooms there; otherwise only the new overlay is redrawn.
            if (Layers.Count == 1)
            {
                ZoomToExtent(source.Extent);
            }
            else if (Overlays.Count == 1 && Layers.CurrentExtent != null)
            {
                ZoomToExtent(Layers.CurrentExtent);
            }
            else
            {
                Refresh(overlay);
            }
        }

        private void RemoveSource(IMapVisual source)
        {
            // The overlay goes first; the selection is cleared only if it came from this source,
            // while highlights and drawings are always cleared; then cache and source are
            // released.
            CloseOverlay(GetOverlay(source.Id));

            if (source.Id == _selectionOverlaySourceId)
            {
                ClearSelection();
            }

            ClearHighlighted();
            ClearDrawing();
            MapCache.RemoveCache(source.Id);
            source.Dispose();
        }

        private void RequestRefresh()
        {
            // Invoke blocks until the UI thread has run the action; before load nothing is drawn.
            Dispatcher.Invoke(new Action(
                () =>
                {
                    if (!IsLoaded)
                    {
                        return;
                    }

                    Refresh();
                }));
        }

        private void SaveCurrentExtent(NotificationMessage<SpitfireExtensions> notificationMessage)
        {
            if (notificationMessage.Notification != "SaveCurrentExtent")
            {
                return;
            }

            // Replies with the current extent paired with the requesting extension.
            var contract = new Pair<SpitfireExtensions, RectangleShape>(notificationMessage.Content, CurrentExtent);
            AppMessager.Messenger.Send(new NotificationMessage<Pair<SpitfireExtensions, RectangleShape>>(contract, "SendCurrentExtentToSpitfireTabViewModels"));
        }

        private void SaveCurrentExtentRoadNetwork(NotificationMessage notificationMessage)
        {
            if (notificationMessage.Notification != "SaveCurrentExtentRoadNetwork")
            {
                return;
            }

            AppMessager.Messenger.Send(new NotificationMessage<RectangleShape>(CurrentExtent, "SendCurrentExtentRoadNetwork"));
        }

        private void SelectClosestFeature()
        {
            // Runs synchronously on the calling thread; a null click position gives null, which
            // leaves the selection cleared and only redraws the overlays.
            ClearSelection();
            SelectShape = SelectShape.Single;

            var newFeatures = Select(LastMouseClickPosition);
            UpdateSelectedFeaturesAndRefresh(newFeatures);
        }

        private async void SelectFeature(NotificationMessage<FeatureCollection> message)
        {
            if (message.Notification != "SelectFeature")
            {
                return;
            }

            // The message's collection becomes the selection itself; _selectionSource must be set,
            // since its id tags the selection.
            SelectedFeatures = message.Content;
            _selectionOverlaySourceId = _selectionSource.Id;

            await RefreshSelection();
        }

        /// <summary>
        /// For various selection shape get the collection of selected Features. 
        /// </summary>
        /// <param name="features"></param>
        /// <returns></returns>
        private async Task SelectFeatures(Feature[] features)
        {
            // Only tracks made with the primary button select; with swapped buttons that is the
            // right button.
            if (SystemParameters.SwapButtons)
            {
                if (LastMouseClickButton != MapMouseButton.Right)
                {
                    return;
                }
            }
            else if (LastMouseClickButton != MapMouseButton.Left)
            {
                return;
            }

            // Holding Alt removes the features under each shape, one shape at a time on a pool
            // thread.
            if (Keyboard.Modifiers == ModifierKeys.Alt)
            {
                foreach (var feature in features)
                {
                    await Task.Run(() => DeselectFeatures(feature));
                }
            }
            else
            {
                FeatureCollection newFeatures = null;

                // Area and line shapes query by shape; Single uses the nearest feature to the
                // click; Boundary uses the clicked area of TopMostAreaLayer.
                switch (SelectShape)
                {
                    case SelectShape.Rectangle:
                    case SelectShape.Polygon:
                    case SelectShape.Circle:
                    case SelectShape.Ellipse:
                    case SelectShape.Polyline:
                        newFeatures = await Task.Run(() => Select(features));
                        break;
                    case SelectShape.Single:
                        if (LastMouseClickPosition != null)
                        {
                            newFeatures = await Task.Run(() => Select(LastMouseClickPosition));
                        }

                        break;
                    case SelectShape.Boundary:
                        if (LastMouseClickPosition != null)
                        {
                            newFeatures = await Task.Run(() => Select(LastMouseClickPosition, TopMostAreaLayer));
                        }

                        break;
                }

                // An empty result keeps the current selection.
                if (newFeatures?.Any() == true)
                {
                    // Ctrl adds to the selection only when both collections have the same column
                    // names; results from a layer with different columns replace the selection
                    // instead.
                    if (Keyboard.Modifiers == ModifierKeys.Control && HasSelectedFeatures)
                    {
                        await Task.Run(() =>
                        {
                            bool areColumnsEqual = false;
                            if (SelectedFeatures.Columns.Count == newFeatures.Columns.Count)
                            {
                                var newFeaturesColumnNames = newFeatures.Columns.Select(c => c.ColumnName).ToHashSet();

                                areColumnsEqual = SelectedFeatures.Columns.All(c => newFeaturesColumnNames.Contains(c.ColumnName));
                            }

                            if (areColumnsEqual)
                            {
                                SelectedFeatures.AddFeatures(newFeatures);
                            }
                            else
                            {
                                SelectedFeatures = newFeatures;
                            }
                        });
                    }
                    else
                    {
                        SelectedFeatures = newFeatures;
                    }
                }
            }

            // The selection is tagged with the current source and redrawn even when nothing
            // changed.
            _selectionOverlaySourceId = _selectionSource.Id;

            await RefreshSelection();
        }

        /// <summary>
        /// When the Control Key is Pressed while Selecting, it would deselect the feature.
        /// </summary>
        /// <param name="shapeFeature"></param>
        private void DeselectFeatures(Feature shapeFeature)
        {
            // Alt-drag removes from the selection the features found under the shape; the query
            // normally uses the selection overlay's own in-memory layer, whose ids match
            // SelectedFeatures.
            if (_selectionSource == null)
            {
                throw new CoreGenericException("Please select the parent layer instead of the sub-layer and try again.", Edition.Standard, null, true);
            }

            // With no drawn selection layer there is nothing to deselect.
            var selectionLayer = (FeatureLayer)_selectionOverlay.Layers.FirstOrDefault();
            if (selectionLayer == null)
            {
                return;
            }

            // Queries against the features stored in memory are more efficient
            if (!(_selectionSource.FeatureLayer is InMemoryFeatureLayer)
                && SelectedFeatures.Count > 10000)
            {
                selectionLayer = _selectionSource.FeatureLayer;
            }

            var wasClosed = selectionLayer.FeatureSource.IsOpen == false;

            try
            {
                if (wasClosed)
                {
                    selectionLayer.Open();
                }

                if (selectionLayer.FeatureSource.Projection != null)
                {
                    if (!selectionLayer.FeatureSource.ProjectionConverter.IsOpen)
                    {
                        selectionLayer.FeatureSource.ProjectionConverter.Open();
                    }
                }

                if (HasSelectedFeatures && selectionLayer != null)
                {
                    List<Feature> selectFeatures = null;

                    // A point removes the nearest feature within 20 pixels; other shapes use
                    // SelectMode, and any other mode throws ArgumentException.
                    if (shapeFeature.GetShape() is PointShape shapeFeatureForPoint)
                    {
                        selectFeatures = GetNearestFeatureToPoint(selectionLayer, shapeFeatureForPoint, new string[] { }).ToList();
                    }
                    else
                    {
                        switch (SelectMode)
                        {
                            case SelectMode.Inside:
                                selectFeatures = selectionLayer.QueryTools.GetFeaturesWithin(shapeFeature, ReturningColumnsType.NoColumns).ToList();
                                break;
                            case SelectMode.Intersecting:
                                selectFeatures = selectionLayer.QueryTools.GetFeaturesIntersecting(shapeFeature, ReturningColumnsType.NoColumns).ToList();
                                break;
                            default:
                                throw new ArgumentException();
                        }
                    }

                    if (selectFeatures != null && selectFeatures.Any())
                    {
                        // Ids go into a set for constant-time lookup; the remaining features form
                        // a new collection with the same columns.
                        HashSet<string> nominatedToRemoveHashSet = selectFeatures.Select(s => s.Id).ToHashSet();

                        SelectedFeatures = new FeatureCollection(SelectedFeatures.Where(s => !nominatedToRemoveHashSet.Contains(s.Id)),
                    SelectedFeatures.Columns);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new CoreGenericException(ex.Message, Edition.Standard, ex, false);
            }
            finally
            {
                if (wasClosed)
                {
                    selectionLayer.CloseWms();
                }
            }
        }

        private void SelectSingleClosestFeature(NotificationMessage<SpitfireExtensions> message)
        {
            if (message.Notification != "SelectSingleClosestFeature")
            {
                return;
            }

            SelectSingleClosestFeature(message.Content);
        }

        /// <summary>
        /// Event Handler For Refreshing to Single Selected stop feature.
        /// </summary>
        /// <param name="message"></param>
        private void SelectSingleClosestFeature(NotificationMessage message)
        {
            if (message.Notification != "SelectSingleClosestFeature")
            {
                return;
            }

            SelectSingleClosestFeature();
        }

        private void SetupMessengers()
        {
            // Handlers registered for the same message type each receive every message of that
            // type and filter by notification text; ToggleBackground alone is registered with a
            // token and receives only messages sent with TurnBackground.
            AppMessager.Messenger.Register<NotificationMessage<SpitfireExtensions>>(this, SelectSingleClosestFeature);
            AppMessager.Messenger.Register<NotificationMessage>(this, SelectSingleClosestFeature);
            AppMessager.Messenger.Register<NotificationMessage<RectangleShape>>(this, ZoomToExtent);
            AppMessager.Messenger.Register<NotificationMessage<FeatureCollection>>(this, SelectFeature);
            AppMessager.Messenger.Register<NotificationMessage>(this, ClearDrawnFeatures);
            AppMessager.Messenger.Register<NotificationMessage>(this, ClearDrawnAndSelectedFeatures);
            AppMessager.Messenger.Register<NotificationMessage>(this, SaveCurrentExtentRoadNetwork);
            AppMessager.Messenger.Register<NotificationMessage<SpitfireExtensions>>(this, SaveCurrentExtent);
            AppMessager.Messenger.Register<NotificationMessage<string>>(this, RefreshActiveOverlay);
            AppMessager.Messenger.Register<NotificationMessage<Feature>>(this, RefreshSelectedStopFeature);
            AppMessager.Messenger.Register<NotificationMessage>(this, RefreshMap);
            AppMessager.Messenger.Register<NotificationMessage<bool>>(this, "TurnBackground", ToggleBackground);
            AppMessager.Messenger.Register<NotificationMessage<StopContract>>(this, ZoomToPoint);
            AppMessager.Messenger.Register<NotificationMessage>(this, UpdateScalesFromSettings);
        }

        private void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the first item of NewItems and OldItems is read; a Reset changes no overlays.
            var newSource = e.NewItems?[0] as IDataSource;
            var oldSource = e.OldItems?[0] as IDataSource;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    RefreshZoom(newSource, AddSource(newSource));
                    break;
                case NotifyCollectionChangedAction.Move:
                    MoveSource(newSource, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveSource(oldSource);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    RemoveSource(oldSource);
                    RefreshZoom(newSource, AddSource(newSource));
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
            }

            // After every change the first Area-type vector source in collection order becomes the
            // area layer for Boundary selection, and HasAreaLayer follows.
            var polygonSources = Layers?.OfType<VectorSource>().Where(s => s.VectorType == VectorType.Area).ToList();

            if (polygonSources != null && polygonSources.Any())
            {
                HasAreaLayer = true;
                TopMostAreaLayer = polygonSources.First().FeatureLayer;
            }
            else
            {
                HasAreaLayer = false;
                TopMostAreaLayer = null;
            }
        }

        private void SourceCollectionItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            switch (e.ChangeType)
            {
                case ItemsChangedEventArgs.ChangeTypes.Visibility:
                    var refreshIds = new List<string>();
                    foreach (var source in e.AffectedVisuals)
                    {
                        // A sector's visibility is set on its layer inside the parent's overlay
                        // and the parent's cache dropped; other visuals toggle their own overlay.
                        if (source is Sector sector)
                        {
                            string key = sector.Parent.Id;
                            var overlay = GetOverlay(key);
                            refreshIds.Add(sector.Parent.Id);
                            ((LayerOverlay)overlay).Layers[sector.Id].IsVisible = source.IsVisible;
                            MapCache.RemoveCache(key);
                        }
                        else
                        {
                            refreshIds.Add(source.Id);
                            GetOverlay(source.Id).IsVisible = source.IsVisible;
                            MapCache.RemoveCache(source.Id);
                        }
                    }

                    // Each overlay is refreshed once, e.g. three sectors of the same parent cause
                    // a single refresh.
                    refreshIds.Distinct().ToList().ForEach(
                        id =>
                        {
                            var overlay = GetOverlay(id);
                            Refresh(overlay);
                        });
                    break;
                case ItemsChangedEventArgs.ChangeTypes.Style:
                    foreach (var style in e.AffectedVisuals)
                    {
                        // A style change drops the cached tiles and redraws that visual's overlay.
                        MapCache.RemoveCache(style);
                        var overlay = GetOverlay(style.Id);
                        Refresh(overlay);
                    }

                    break;
            }
        }

        private void UpdateScalesFromSettings(NotificationMessage message)
        {
            if (message.Notification != "UpdateScalesFromSettings")
            {
                return;
            }

            UpdateZoomStep(ApplicationLifeTimeService.CurrentSettings.ScaleSettings.Scales);
            Refresh();
        }

        /// <summary>
        /// Columns are taken from the new features before merging; an empty selection is replaced
        /// by the new collection, otherwise the new features are appended.
        /// </summary>
        private async void UpdateSelectedFeaturesAndRefresh(FeatureCollection newFeatures)
        {
            if (newFeatures != null)
            {
                SelectedFeatures.Columns = newFeatures.Columns;
                if (SelectedFeatures.Any() == false)
                {
                    SelectedFeatures = newFeatures;
                }
                else
                {
                    SelectedFeatures.AddFeatures(newFeatures);
                }

                _selectionOverlaySourceId = _selectionSource.Id;
            }

            await RefreshSelection();
        }

        private void UpdateZoomStep(IList<ScaleItem> scaleItems)
        {
            if (scaleItems == null || !scaleItems.Any())
            {
                return;
            }

            var sources = Layers;
            if (sources != null)
            {
                // Tiles drawn at the old scales are dropped.
                MapCache.RemoveCache(sources);
            }

            var zoomLevel = new ZoomLevelSet();
            var items = zoomLevel.GetZoomLevels();

            // Each level of a new ZoomLevelSet takes the scale and name of the item at the same
            // position, so the first item sets level 1; the minimum and maximum scales come from
            // all items.
            int i = 0;
            foreach (var z in items)
            {
                var scaleItem = scaleItems[i++];
                z.Scale = scaleItem.Value;
                z.Name = scaleItem.LevelName;
            }

            ZoomLevelSet = zoomLevel;
            MinimumScale = scaleItems.Min(s => s.Value);
            MaximumScale = scaleItems.Max(s => s.Value);
        }

        private void VisibilityDrawingCommandExecute(bool isChecked)
        {
            VisibilityDrawing(isChecked);
        }

        private void ZoomToExtent(NotificationMessage<RectangleShape> obj)

        {
            if (obj.Notification != "ZoomToExtent")
            {
                return;
            }

            // The extent comes from the message content.
            ZoomToExtent(((GenericMessage<RectangleShape>)obj).Content);
        }

        private void ZoomToExtentCommandExecute(RectangleShape extent)
        {
            ZoomToExtent(extent);
        }

        private void ZoomToFeature()
        {
            // Zooms to the union of the highlighted features' bounding boxes, fitted to the
            // control's size.
            var shapes = new Collection<BaseShape>();

            foreach (var feature in HighlightedFeatures)
            {
                shapes.Add(feature.GetBoundingBox());
            }

            var newExtent = MapUtil.GetDrawingExtent(MapUtil.GetBoundingBoxOfItems(shapes), (float)ActualWidth, (float)ActualHeight);
            ZoomToExtent(newExtent);
        }

        private bool ZoomToFeatureCommandCanExecute(MouseButtonEventArgs args)
        {
            return HasHighlightedFeatures;
        }

        private void ZoomToFeatureCommandExecute(MouseButtonEventArgs args)
        {
            ZoomToFeature();
        }

        private void ZoomToPoint(NotificationMessage<StopContract> obj)
        {
            if (obj.Notification != "ZoomToStopPoint" || obj.Content == null)
            {
                return;
            }

            var stopContract = obj.Content;
            ClearHighlighted();

            // The stop's coordinates are in the data projection; with a background they are
            // projected to WMS, otherwise the projection has the same source and target.
            var args = new ProjectionArgs(Projection, ProjectionArgs.BackgroundEnabled ? ProjectionDefinitions.WmsProjectionId : Projection);

            // A box 1000 units either side of the stop, e.g. a stop at (500000, 180000) gives
            // 499000 to 501000 by 179000 to 181000.
            var rect = new RectangleShape(stopContract.XCoord - 1000, stopContract.YCoord + 1000, stopContract.XCoord + 1000, stopContract.YCoord - 1000);
            rect = rect.Project(args);
            ZoomToExtent(rect);

            // The stop becomes a highlighted point feature with its ids as attributes.
            Feature f = new Feature(stopContract.XCoord, stopContract.YCoord);
            f.ColumnValues.Add("StopId", Convert.ToString(stopContract.StopId));
            f.ColumnValues.Add("Code", Convert.ToString(stopContract.Code));
            f.ColumnValues.Add("PTNetworkId", Convert.ToString(stopContract.PTNetworkId));

            f = f.Project(args);
            HighlightedFeatures.Add(f);

            // Columns are created when null, and the three column names are appended.
            if (HighlightedFeatures.Columns == null)
                HighlightedFeatures.Columns = new Collection<FeatureSourceColumn>();
            HighlightedFeatures.Columns.Add(new FeatureSourceColumn("StopId"));
            HighlightedFeatures.Columns.Add(new FeatureSourceColumn("Code"));
            HighlightedFeatures.Columns.Add(new FeatureSourceColumn("PTNetworkId"));

            RefreshHighlight();
        }

        private void ZoomToPreviousCommandExecute()
        {
            ZoomToPreviousExtent();
        }

        private void ZoomToSelectedFeaturesCommandExecute()
        {
            ZoomToSelection();
        }

        #endregion
    }
}
