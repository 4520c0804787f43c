/*
 * Clock sets DateTime to the current time and computes three dial angles in degrees. A
 * DispatcherTimer is created and started in OnApplyTemplate, and it re-arms itself near each whole
 * second.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PointMap.Wpf.Controls
{
	public class Clock : Control
	{
		public static readonly DependencyProperty DateTimeProperty;
		public static readonly DependencyProperty HoursAngleProperty;
		public static readonly DependencyProperty MinutesAngleProperty;
		public static readonly DependencyProperty SecondsAngleProperty;

		public DateTime DateTime
		{
			get => (DateTime)GetValue(DateTimeProperty);
			set => SetValue(DateTimeProperty, value);
		}

		public double HoursAngle
		{
			get => (double)GetValue(HoursAngleProperty);
			set => SetValue(HoursAngleProperty, value);
		}

		public double MinutesAngle
		{
			get => (double)GetValue(MinutesAngleProperty);
			set => SetValue(MinutesAngleProperty, value);
		}

		public double SecondsAngle
		{
			get => (double)GetValue(SecondsAngleProperty);
			set => SetValue(SecondsAngleProperty, value);
		}

		static Clock()
		{
			// The default DateTime.Now is read once, when the metadata is built, not per instance.
			DateTimeProperty = DependencyProperty.Register(nameof(DateTime), typeof(DateTime), typeof(Clock),
				new PropertyMetadata(DateTime.Now));

			HoursAngleProperty = DependencyProperty.Register(nameof(HoursAngle), typeof(double), typeof(Clock));

			MinutesAngleProperty = DependencyProperty.Register(nameof(MinutesAngle), typeof(double), typeof(Clock));

			SecondsAngleProperty = DependencyProperty.Register(nameof(SecondsAngle), typeof(double), typeof(Clock));
			
			DefaultStyleKeyProperty.OverrideMetadata(typeof(Clock),
				new FrameworkPropertyMetadata(typeof(Clock)));
		}

		private DispatcherTimer timer;

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			UpdateDateTime();
			timer = new DispatcherTimer();
			// This aims the first tick at the next whole second; for example, at 10:15:30.300 the
			// interval is 700 ms.
			timer.Interval = TimeSpan.FromMilliseconds(1000 - DateTime.Now.Millisecond);
			timer.Tick += (d, e) =>
			{
				UpdateDateTime();
				// The interval is recomputed on every tick so that ticks stay near whole seconds.
				timer.Interval = TimeSpan.FromMilliseconds(1000 - DateTime.Now.Millisecond);
				timer.Start();
			};
			timer.Start();
		}

		public void Start()
		{
			// Start and Stop rely on the timer created in OnApplyTemplate, so they must not be
			// called before the template is applied.
			timer.Start();
		}

		public void Stop()
		{
			timer.Stop();
		}

		private void UpdateDateTime()
		{
			DateTime = DateTime.Now;
			// Seconds and minutes map 60 steps onto 360 degrees (6 each). Hour runs 0 to 23, so
			// HoursAngle spans 0 to 690; 15:00 gives 450, the same position as 90.
			SecondsAngle = DateTime.Now.Second * 6;
			MinutesAngle = DateTime.Now.Minute * 6;
			HoursAngle = DateTime.Now.Hour * 30;
		}
	}
}
