/*
 * Keeps the selected item of a list box vertically centred by animating the Canvas.Top of the
 * template's items presenter, and places that presenter horizontally according to
 * HorizontalContentAlignment. OnApplyTemplate looks up the template parts and runs the first
 * positioning. After that, selection changes re-run the vertical animation. Size changes re-clip
 * the control and re-run horizontal placement, the vertical animation and the sizing of the
 * navigation panel. All item maths assumes every item has the same height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PointMap.Wpf;

[TemplatePart(Name=ItemsContainerElementName,Type=typeof(System.Windows.Controls.Canvas))]
[TemplatePart(Name=NavigationPanelElementName,Type=typeof(System.Windows.Controls.Panel))]
[TemplatePart(Name=ItemsPresenterElementName,Type=typeof(System.Windows.Controls.ItemsPresenter))]
public class AnimatedListBox : ListBox
{
    /// <summary>
    /// Animation length in milliseconds, default 300; PositionElements turns it into a Duration
    /// each time it runs, so a change applies from the next transition.
    /// </summary>
    public static readonly DependencyProperty TransitionDurationProperty =
        DependencyProperty.Register("TransitionDuration", typeof(int), typeof(AnimatedListBox),
            new PropertyMetadata(300));

    /// <summary>
    /// Default easing is a BackEase with zero amplitude, so it has no overshoot, easing in and out;
    /// it is handed to each new DoubleAnimation.
    /// </summary>
    public static readonly DependencyProperty EasingProperty =
        DependencyProperty.Register("Easing", typeof(EasingFunctionBase), typeof(AnimatedListBox),
            new PropertyMetadata(new BackEase { Amplitude = 0, EasingMode = EasingMode.EaseInOut}));

    private const string ItemsContainerElementName = "PART_ItemsContainerElement";
    private const string ItemsPresenterElementName = "PART_ItemsPresenterElement";
    private const string NavigationPanelElementName = "PART_NavigationPanelElement";

    private Canvas? itemsContainerElement;
    private Panel? navigationPanelElement;
    /// <summary>
    /// Set by OnApplyTemplate and null until then or when the template lacks the part; every method
    /// that uses it returns early on null.
    /// </summary>
    private ItemsPresenter? itemsPresenter;

    [System.ComponentModel.Category("AnimatedListBox")]
    public int TransitionDuration
    {
        get
        {
            return (int)GetValue(TransitionDurationProperty);
        }
        set
        {
            SetValue(TransitionDurationProperty, value);
        }
    }

    [System.ComponentModel.Category("AnimatedListBox")]
    public EasingFunctionBase Easing
    {
        get
        {
            return (EasingFunctionBase)GetValue(EasingProperty);
        }
        set
        {
            SetValue(EasingProperty, value);
        }
    }
    public AnimatedListBox()
    {
        // Makes the control look up its default style by this type rather than by ListBox.
        DefaultStyleKey = typeof(AnimatedListBox);
        SelectionChanged += this_OnSelectionChanged;
        SizeChanged += this_OnSizeChanged;
    }
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        itemsContainerElement = (Canvas?)GetTemplateChild((ItemsContainerElementName));

        _= itemsContainerElement;

        itemsPresenter = (ItemsPresenter?)Template.FindName(ItemsPresenterElementName, this);

        if(itemsPresenter is not null)
        {
            // Canvas.Top and Canvas.Left default to NaN; setting them to 0 gives the first
            // animation a numeric start and pins the presenter to the left edge.
            Canvas.SetTop(itemsPresenter, 0);
            Canvas.SetLeft(itemsPresenter, 0);
            PositionElements();
        }
        navigationPanelElement = (Panel?)GetTemplateChild(NavigationPanelElementName);

        if(navigationPanelElement is not null)
        {
            SetNavigationPanelHeight();
        }
    }
    private void PositionElements()
    {
        // With no presenter or no items there is nothing to centre, and the count check also keeps
        // the division below from dividing by zero.
        if(itemsPresenter is null || Items.Count == 0)
        {
            return;
        }
        // A zero desired height means the presenter has not been measured yet; item height would
        // come out as 0 and the offset would ignore the selection.
        if(itemsPresenter.DesiredSize.Height == 0)
        {
            return;
        }
        if(HorizontalContentAlignment == HorizontalAlignment.Stretch)
        {
            itemsPresenter.Width = ActualWidth;
        }

        // Item height is averaged over the whole presenter, so uneven item heights put the centre
        // off.
        var itemHeight = itemsPresenter.DesiredSize.Height / Items.Count;

        // Offset that puts the middle of the selected item at the middle of the control; with no
        // selection it centres item 0. Example: height 400 and 10 items with desired height 500
        // give itemHeight 50, and SelectedIndex 3 gives 200 - 25 - 150 = 25.
        var topMargin = ActualHeight / 2 - itemHeight / 2 - (SelectedIndex == -1 ? 0 : SelectedIndex) * itemHeight;

        var duration = new Duration(TimeSpan.FromMilliseconds(TransitionDuration));

        var storyboard = new Storyboard();

        // No From is set, so each animation starts from the current Canvas.Top, and a new
        // selection made mid-transition glides on from wherever the presenter is.
        var doubleAnimation = new DoubleAnimation
        {
            BeginTime = TimeSpan.Zero,
            Duration = duration,
            To = topMargin,
            EasingFunction = Easing
        };

        Storyboard.SetTarget(doubleAnimation, itemsPresenter);
        Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(Canvas.TopProperty));

        storyboard.Children.Add(doubleAnimation);

        storyboard.Begin();
    }

    private void PositionElementContainer()
    {
        if(itemsPresenter is null)
        {
            return;
        }

        switch(HorizontalContentAlignment)
        {
            default: return;
                
            case HorizontalAlignment.Center:
                // Centred means half the control width minus half the presenter width: widths 400
                // and 300 give 50.
                Canvas.SetLeft(itemsPresenter, ActualWidth / 2 -itemsPresenter.ActualWidth / 2);
                return;

            case HorizontalAlignment.Left:
                Canvas.SetLeft(itemsPresenter, 0);
                return;

            case HorizontalAlignment.Right:
                Canvas.SetLeft(itemsPresenter, ActualWidth - itemsPresenter.ActualWidth);
                return;
            
            case HorizontalAlignment.Stretch:
                // Stretch makes the presenter as wide as the control and leaves Canvas.Left as it
                // is.
                itemsPresenter.Width = ActualWidth;
                break;
        }
    }

    private void SetNavigationPanelHeight()
    {
        if(navigationPanelElement is null || itemsPresenter is null)
        {
            return;
        }
        if(Items.Count == 0)
        {
            navigationPanelElement.Height = 0;
            return;
        }
        // The navigation panel is made one item tall, using the presenter's ActualHeight rather
        // than the DesiredSize used by PositionElements.
        navigationPanelElement.Height = itemsPresenter.ActualHeight / Items.Count;
    }
    private void this_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Clipping to the control's own bounds hides the parts of the presenter that Canvas.Top
        // moves above or below it.
        Clip = new RectangleGeometry
        {
            Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height)
        };
        // Horizontal placement runs before the vertical animation, and the panel height is set
        // last, from the presenter's current size.
        PositionElementContainer();    
        PositionElements();
        SetNavigationPanelHeight();
    }
    private void this_OnSelectionChanged(object sender, SelectionChangedEventArgs e) => PositionElements();

}
