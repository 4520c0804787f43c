/*
 * Builds a fixed 72-entry color palette and defines the entries it holds. Standard starts with
 * twelve named base colors, then appends five tiers of twelve shades, where white is darkened,
 * black lightened and the other ten hues lightened or darkened by a tier percentage. Each shade
 * comes from PaletteColor.Lighten or Darken, which blend toward white or black and give the new
 * entry a descriptive name.
 */
using System;
using System.Collections.Generic;

using System.Windows.Media;

using PointMap.WPF.Extensions;

namespace PointMap.Wpf.Palette
{
    public class Palette
    {
        #region Properties

        /// <summary>
        /// Builds a new list on every access. Indices 0 and 1 stay the base White and Black and 2
        /// to 11 the base hues, so each tier reads only the first twelve entries; entry 12 + 12*k +
        /// n is the tier-k shade of base n. Tiers use white darker 5, 15, 25, 35, 50, black lighter
        /// 50, 35, 25, 15, 5, and hues lighter 80, 60, 40 then darker 25, 50, so index 27 is "Red,
        /// Lighter 60%".
        /// </summary>
        public static List<PaletteColor> Standard
        {
            get
            {
                var colors = new List<PaletteColor>();

                // Generate the base colors
                colors.Add(new PaletteColor { Color = Colors.White, Name = "White" });
                colors.Add(new PaletteColor { Color = Colors.Black, Name = "Black" });
                colors.Add(new PaletteColor { Color = Colors.DarkRed, Name = "Dark Red" });
                colors.Add(new PaletteColor { Color = Colors.Red, Name = "Red" });
                colors.Add(new PaletteColor { Color = Colors.Orange, Name = "Orange" });
                colors.Add(new PaletteColor { Color = Colors.Yellow, Name = "Yellow" });
                colors.Add(new PaletteColor { Color = Colors.LightGreen, Name = "Light Green" });
                colors.Add(new PaletteColor { Color = Colors.Green, Name = "Green" });
                colors.Add(new PaletteColor { Color = Colors.LightBlue, Name = "Light Blue" });
                colors.Add(new PaletteColor { Color = Colors.Blue, Name = "Blue" });
                colors.Add(new PaletteColor { Color = Colors.DarkBlue, Name = "Dark Blue" });
                colors.Add(new PaletteColor { Color = Colors.Purple, Name = "Purple" });

                // Generate all other colors
                colors.Add(PaletteColor.Darken(colors[0], 5));
                colors.Add(PaletteColor.Lighten(colors[1], 50));

                for (int n = 2; n < 12; n++)
                {
                    colors.Add(PaletteColor.Lighten(colors[n], 80));
                }

                colors.Add(PaletteColor.Darken(colors[0], 15));
                colors.Add(PaletteColor.Lighten(colors[1], 35));

                for (int n = 2; n < 12; n++)
                {
                    colors.Add(PaletteColor.Lighten(colors[n], 60));
                }

                colors.Add(PaletteColor.Darken(colors[0], 25));
                colors.Add(PaletteColor.Lighten(colors[1], 25));

                for (int n = 2; n < 12; n++)
                {
                    colors.Add(PaletteColor.Lighten(colors[n], 40));
                }

                colors.Add(PaletteColor.Darken(colors[0], 35));
                colors.Add(PaletteColor.Lighten(colors[1], 15));

                for (int n = 2; n < 12; n++)
                {
                    colors.Add(PaletteColor.Darken(colors[n], 25));
                }

                colors.Add(PaletteColor.Darken(colors[0], 50));
                colors.Add(PaletteColor.Lighten(colors[1], 5));

                for (int n = 2; n < 12; n++)
                {
                    colors.Add(PaletteColor.Darken(colors[n], 50));
                }

                return colors;
            }
        }

        #endregion
    }

    public class PaletteColor
    {
        #region Properties

        public Color Color { get; set; }
        /// <summary>
        /// Creates a new brush on each read from the current Color, so a later Color change shows
        /// in brushes read afterwards but not in ones already handed out.
        /// </summary>
        public SolidColorBrush Brush { get { return new SolidColorBrush(Color); } }

        public string Name { get; set; }

        #endregion

        #region Public Vethods

        /// <summary>
        /// Returns a new entry and leaves the input unchanged; percent is scaled to a 0..1 blend
        /// factor toward white, so 80 gives 0.8f and the name "Red, Lighter 80%".
        /// </summary>
        public static PaletteColor Lighten(PaletteColor pColor, double percent)
        {
            return new PaletteColor
            {
                Name = String.Format("{0}, Lighter {1}%", pColor.Name, percent),
                Color = pColor.Color.ToDrawingColor().Lerp(Colors.White.ToDrawingColor(), (float)((1.0/100)*percent)).ToMediaColor()
            };
        }

        public static PaletteColor Darken(PaletteColor pColor, double percent)
        {
            return new PaletteColor
            {
                Name = String.Format("{0}, Darker {1}%", pColor.Name, percent),
                Color = pColor.Color.ToDrawingColor().Lerp(Colors.Black.ToDrawingColor(), (float)((1.0 / 100) * percent)).ToMediaColor()
            };
        }

        /// <summary>
        /// Replaces only the alpha and keeps R, G and B; Convert.ToByte rounds 255*opacity to
        /// nearest with ties to even (0.5 gives 128) and throws OverflowException outside the byte
        /// range, e.g. opacity 1.1.
        /// </summary>
        public void ChangeOpacity(double opacity)
        {
            var opacityByte = Convert.ToByte(255.0 * opacity);

            this.Color = Color.FromArgb(opacityByte, this.Color.R, this.Color.G, this.Color.B);
        }

        #endregion
    }
}
