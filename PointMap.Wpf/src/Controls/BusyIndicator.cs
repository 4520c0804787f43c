/*
 * BusyIndicator shows a "working" display: while IsBusy is true, a 100 ms DispatcherTimer animates
 * one item of the template's point ItemsControl on each tick. Setting IsBusy to true runs Start,
 * which shows the control and starts the timer. Setting it false runs Stop, which halts the timer
 * and hides the control. Each tick copies the timelines of the PointAnimation storyboard onto the
 * current item. The tick then steps the shared _counter backwards through the items, wrapping to
 * the end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace PointMap.Wpf.Controls
{
	/// <summary>
	/// The template must contain an ItemsControl with this name that already holds at least one
	/// item, or OnApplyTemplate throws.
	/// </summary>
	[TemplatePart(Name = PointItemsControl, Type = typeof(ItemsControl))]
	public class BusyIndicator : ContentControl
	{
		private const string PointItemsControl = "PART_PointItemsControl";
		public static readonly DependencyProperty PointAnimationProperty;
		public static readonly DependencyProperty PointCountProperty;
		public static readonly DependencyProperty PointSizeProperty;
		public static readonly DependencyProperty IsBusyProperty;
		public static readonly DependencyProperty PointBrushProperty;

		public Storyboard PointAnimation
		{
			get => (Storyboard)GetValue(PointAnimationProperty);
			set => SetValue(PointAnimationProperty, value);
		}

		public int PointCount
		{
			get => (int)GetValue(PointCountProperty);
			set => SetValue(PointCountProperty, value);
		}

		public int PointSize
		{
			get => (int)GetValue(PointSizeProperty);
			set => SetValue(PointSizeProperty, value);
		}

		public bool IsBusy
		{
			get => (bool)GetValue(IsBusyProperty);
			set => SetValue(IsBusyProperty, value);
		}

		public Brush PointBrush
		{
			get => (Brush)GetValue(PointBrushProperty);
			set => SetValue(PointBrushProperty, value);
		}

		static BusyIndicator()
		{
			PointAnimationProperty = DependencyProperty.Register("PointAnimation", typeof(Storyboard), typeof(BusyIndicator));

			// When not set, PointCount defaults to 8, PointSize to 16 and PointBrush to Silver.
			PointCountProperty = DependencyProperty.Register(nameof(PointCount), typeof(int), typeof(BusyIndicator), new UIPropertyMetadata(8));

			PointSizeProperty = DependencyProperty.Register(nameof(PointSize), typeof(int), typeof(BusyIndicator), new UIPropertyMetadata(16));

			IsBusyProperty = DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(BusyIndicator),
				new FrameworkPropertyMetadata(IsBusyPropertyChanged));

			PointBrushProperty = DependencyProperty.Register(nameof(PointBrush), typeof(Brush), typeof(BusyIndicator), new UIPropertyMetadata(Brushes.Silver));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(BusyIndicator),
				new FrameworkPropertyMetadata(typeof(BusyIndicator)));
		}

		/// <summary>
		/// One timer serves every busy cycle; Start and Stop attach and detach the Tick handler
		/// instead of creating new timers.
		/// </summary>
		private DispatcherTimer _timer = new DispatcherTimer();
		private ItemsControl _pointItemsControl;
		/// <summary>
		/// Index of the next item to animate; it starts at 0 and then counts down.
		/// </summary>
		private int _counter;

		public BusyIndicator() => Unloaded += (d, e) =>
		{
			// The timer is stopped on unload so it does not keep ticking for a control that is no
			// longer shown.
			if (_timer is { IsEnabled: true })
			{
				_timer.Stop();
			}
		};

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
			_pointItemsControl = Template.FindName(PointItemsControl, this) as ItemsControl;
			// This check also fails when the part exists but has no items, because TimerTick
			// indexes into Items.
			if (_pointItemsControl is not { HasItems: true }) throw new Exception("Template error");
			
			_timer.Interval = TimeSpan.FromMilliseconds(100);
		}

		private static void IsBusyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var indicator = (BusyIndicator)d;
			// This runs only when IsBusy actually changes, so setting the same value twice does
			// not start a second cycle.
			if ((bool)e.NewValue) indicator.Start();
			else indicator.Stop();
		}

		private void Start()
		{
			Visibility = Visibility.Visible;
			// Tick is attached here and detached in Stop, so each busy cycle has one handler.
			_timer.Tick += TimerTick;
			_timer.Start();
		}

		private void Stop()
		{
			_timer.Stop();
			_timer.Tick -= TimerTick;
			// Hidden keeps the control's layout space, unlike Collapsed.
			Visibility = Visibility.Hidden;
		}

		private void TimerTick(object sender, EventArgs e)
		{
			if (_pointItemsControl is null) return;
			
			var item = _pointItemsControl.Items[_counter] as FrameworkElement;
			StartAnimation(item);

			// With 8 items, the order is 0, 7, 6, ... 1, 0: after index 0, the counter wraps to
			// Count - 1.
			_counter--;
			if (_counter < 0) _counter = _pointItemsControl.Items.Count - 1;
		}

		private DrawingVisual CreatePoint()
		{
			var point = new DrawingVisual();
			var pointContext = point.RenderOpen();
			var bounds = new Rect(new Size(PointSize, PointSize));
			pointContext.DrawEllipse(Brushes.Silver, null, new Point(PointSize / 2, PointSize / 2), PointSize / 2, PointSize / 2);
			pointContext.Close();
			return point;
		}

		private void StartAnimation(FrameworkElement element)
		{
			var animation = new Storyboard();
			// Each tick builds a new storyboard from clones, so earlier points keep animating and
			// the shared PointAnimation is never retargeted.
			foreach (var source in PointAnimation.Children)
			{
				var child = source.Clone();
				animation.Children.Add(child);
				Storyboard.SetTarget(child, element);
			}
			animation.Begin();
		}
	}
}
