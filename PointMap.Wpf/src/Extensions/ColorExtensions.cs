using System.Drawing;

namespace PointMap.WPF.Extensions;

public static class ColorExtensions
{
    /// <summary>
    /// Copies the alpha, red, green and blue bytes unchanged, with no colour-space conversion.
    /// </summary>
    public static Color ToDrawingColor(this System.Windows.Media.Color color) => Color.FromArgb(color.A, color.R, color.G, color.B);
    public static System.Windows.Media.Color ToMediaColor(this Color color) => System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);

    /// <summary>
    /// Moves each of the four channels the fraction amount of the way from color to target: red 100
    /// towards 200 at 0.25 gives 125. Amounts outside 0 to 1 give channels outside 0 to 255, which
    /// FromArgb rejects.
    /// </summary>
    public static Color Lerp(this Color color, Color target, float amount) => Color.FromArgb(
        Lerp(color.A, target.A, amount), Lerp(color.R, target.R, amount), Lerp(color.G, target.G, amount), Lerp(color.B, target.B, amount));

    private static int Lerp(byte from, byte to, float amount) => (int)(from + (to - from) * amount);
}
