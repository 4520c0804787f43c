namespace PointMap.Wpf;

/// <summary>
/// Defines whether content is shown or hidden during a transition.
/// </summary>
public enum TransitionDirection
{
    /// <summary>
    /// Show the content.
    /// </summary>
    Show,

    /// <summary>
    /// Hide the content.
    /// </summary>
    Hide
}

/// <summary>
/// Defines the direction of the slide during a transition.
/// </summary>
public enum SlideDirection
{
    /// <summary>
    /// Slide content toward the right when transitioning.
    /// </summary>
    LeftToRight,

    /// <summary>
    /// Slide content toward the left when transitioning.
    /// </summary>
    RightToLeft,

    /// <summary>
    /// Slide content toward the bottom when transitioning.
    /// </summary>
    TopToBottom,

    /// <summary>
    /// Slide content toward the top when transitioning.
    /// </summary>
    BottomToTop
}

/// <summary>
/// Defines the easing function to use during a transition.
/// </summary>
public enum EasingFunction
{
    /// <summary>
    /// Easing choices for a transition; the enum sets no numeric values, so members take 0, 1 and 2
    /// by declaration order, and reordering them changes any stored or bound value.
    /// </summary>
    Slide,

    Ease,

    Elastic
}
