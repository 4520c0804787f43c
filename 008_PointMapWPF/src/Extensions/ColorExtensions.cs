using System.Drawing;

namespace PointMap.WPF.Extensions;

public static class ColorExtensions
{
    /// <summary>
    /// Copies the alpha, red, green and blue bytes unchanged, with no colour-space conversion.
    /// </summary>
    public static Color ToDrawingColor(this System.Windows.Media.Color color) => Color.FromArgb(color.A, color.R, color.G, color.B);
    public static System.Windows.Media.Color ToMediaColor(this Color color) => System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
}
