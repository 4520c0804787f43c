// Stand-in for the map engine's colours, fonts, brushes, pens, styles and zoom levels
// (ThinkGeo.Core, not served here). Styles only hold what they are given; the canvas draws nothing.
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ThinkGeo.Core
{
    public struct GeoColor
    {
        public GeoColor(int alpha, int red, int green, int blue)
        {
            AlphaComponent = (byte)alpha;
            RedComponent = (byte)red;
            GreenComponent = (byte)green;
            BlueComponent = (byte)blue;
        }

        public GeoColor(int alpha, GeoColor fromColor)
            : this(alpha, fromColor.RedComponent, fromColor.GreenComponent, fromColor.BlueComponent)
        {
        }

        public byte AlphaComponent { get; }

        public byte RedComponent { get; }

        public byte GreenComponent { get; }

        public byte BlueComponent { get; }

        public static GeoColor FromArgb(int alpha, int red, int green, int blue) => new GeoColor(alpha, red, green, blue);

        public static GeoColor FromArgb(int alpha, GeoColor baseColor) => new GeoColor(alpha, baseColor);
    }

    public static class GeoColors
    {
        public static GeoColor Black => new GeoColor(255, 0, 0, 0);

        public static GeoColor White => new GeoColor(255, 255, 255, 255);

        public static GeoColor Red => new GeoColor(255, 255, 0, 0);

        public static GeoColor Blue => new GeoColor(255, 0, 0, 255);
    }

    [Flags]
    public enum DrawingFontStyles
    {
        Regular = 0,
        Bold = 1,
        Italic = 2
    }

    public class GeoFont
    {
        public GeoFont(string fontName, float size, DrawingFontStyles style)
        {
            FontName = fontName;
            Size = size;
            Style = style;
        }

        public string FontName { get; }

        public float Size { get; }

        public DrawingFontStyles Style { get; }
    }

    public abstract class GeoBrush
    {
    }

    public class GeoSolidBrush : GeoBrush
    {
        public GeoSolidBrush(GeoColor color)
        {
            Color = color;
        }

        public GeoColor Color { get; set; }
    }

    public enum LineDashStyle
    {
        Solid,
        Dash,
        Dot,
        Custom
    }

    public class GeoPen
    {
        public GeoPen(GeoColor color, float width)
        {
            Color = color;
            Width = width;
        }

        public GeoColor Color { get; set; }

        public float Width { get; set; }

        public LineDashStyle DashStyle { get; set; }
    }

    public abstract class Style
    {
    }

    public enum PointSymbolType
    {
        Circle,
        Square,
        Triangle,
        Cross,
        Star,
        Diamond
    }

    public class PointStyle : Style
    {
        public PointStyle()
        {
        }

        public PointStyle(GeoImage image)
        {
            Image = image;
        }

        public GeoImage Image { get; set; }

        public PointSymbolType SymbolType { get; set; }

        public float SymbolSize { get; set; }

        public GeoSolidBrush FillBrush { get; set; }

        public GeoPen OutlinePen { get; set; }

        public static PointStyle CreateSimplePointStyle(PointSymbolType symbolType, GeoColor fillColor, float size) =>
            new PointStyle { SymbolType = symbolType, FillBrush = new GeoSolidBrush(fillColor), SymbolSize = size };

        public static PointStyle CreateSimpleSquareStyle(GeoColor fillColor, float size, GeoColor outlineColor, float outlineWidth) =>
            new PointStyle { SymbolType = PointSymbolType.Square, FillBrush = new GeoSolidBrush(fillColor), SymbolSize = size, OutlinePen = new GeoPen(outlineColor, outlineWidth) };
    }

    public class LineStyle : Style
    {
        public GeoPen CenterPen { get; set; }

        public bool RoundCap { get; set; }

        public static LineStyle CreateSimpleLineStyle(GeoColor centerLineColor, float centerLineWidth, bool roundCap) =>
            new LineStyle { CenterPen = new GeoPen(centerLineColor, centerLineWidth), RoundCap = roundCap };
    }

    public class AreaStyle : Style
    {
        public GeoSolidBrush FillBrush { get; set; }

        public GeoPen OutlinePen { get; set; }

        public static AreaStyle CreateSimpleAreaStyle(GeoColor fillColor) => new AreaStyle { FillBrush = new GeoSolidBrush(fillColor) };

        public static AreaStyle CreateSimpleAreaStyle(GeoColor fillColor, GeoColor outlineColor) =>
            new AreaStyle { FillBrush = new GeoSolidBrush(fillColor), OutlinePen = new GeoPen(outlineColor, 1) };
    }

    public class TextStyle : Style
    {
        public TextStyle(string textColumnName, GeoFont font, GeoSolidBrush textBrush)
        {
            TextColumnName = textColumnName;
            Font = font;
            TextBrush = textBrush;
        }

        public string TextColumnName { get; set; }

        public GeoFont Font { get; set; }

        public GeoSolidBrush TextBrush { get; set; }

        public GeoSolidBrush MaskBrush { get; set; }

        public double TextLineSegmentRatio { get; set; }

        public float YOffsetInPixel { get; set; }

        public bool ForceHorizontalLabelForLine { get; set; }

        public static TextStyle CreateMaskTextStyle(string textColumnName, string fontFamilyName, float fontSize, DrawingFontStyles drawingFontStyle, GeoColor fontColor, GeoColor maskColor) =>
            new TextStyle(textColumnName, new GeoFont(fontFamilyName, fontSize, drawingFontStyle), new GeoSolidBrush(fontColor)) { MaskBrush = new GeoSolidBrush(maskColor) };
    }

    public enum ApplyUntilZoomLevel
    {
        None,
        Level01, Level02, Level03, Level04, Level05, Level06, Level07, Level08, Level09, Level10,
        Level11, Level12, Level13, Level14, Level15, Level16, Level17, Level18, Level19, Level20
    }

    public class ZoomLevel
    {
        public ZoomLevel(double scale)
        {
            Scale = scale;
        }

        public string Name { get; set; }

        public double Scale { get; set; }

        public PointStyle DefaultPointStyle { get; set; }

        public LineStyle DefaultLineStyle { get; set; }

        public AreaStyle DefaultAreaStyle { get; set; }

        public TextStyle DefaultTextStyle { get; set; }

        public ApplyUntilZoomLevel ApplyUntilZoomLevel { get; set; }

        internal bool HasStyle => DefaultPointStyle != null || DefaultLineStyle != null || DefaultAreaStyle != null || DefaultTextStyle != null;
    }

    /// <summary>
    /// Twenty zoom levels, each half the scale of the one before, starting from the whole world in
    /// Web Mercator at 96 dots per inch.
    /// </summary>
    public class ZoomLevelSet
    {
        private const double WorldScale = 591657527.591555;

        public ZoomLevelSet()
        {
            var levels = Enumerable.Range(0, 20).Select(i => new ZoomLevel(WorldScale / Math.Pow(2, i))).ToArray();
            ZoomLevel01 = levels[0]; ZoomLevel02 = levels[1]; ZoomLevel03 = levels[2]; ZoomLevel04 = levels[3];
            ZoomLevel05 = levels[4]; ZoomLevel06 = levels[5]; ZoomLevel07 = levels[6]; ZoomLevel08 = levels[7];
            ZoomLevel09 = levels[8]; ZoomLevel10 = levels[9]; ZoomLevel11 = levels[10]; ZoomLevel12 = levels[11];
            ZoomLevel13 = levels[12]; ZoomLevel14 = levels[13]; ZoomLevel15 = levels[14]; ZoomLevel16 = levels[15];
            ZoomLevel17 = levels[16]; ZoomLevel18 = levels[17]; ZoomLevel19 = levels[18]; ZoomLevel20 = levels[19];
        }

        public ZoomLevel ZoomLevel01 { get; set; }
        public ZoomLevel ZoomLevel02 { get; set; }
        public ZoomLevel ZoomLevel03 { get; set; }
        public ZoomLevel ZoomLevel04 { get; set; }
        public ZoomLevel ZoomLevel05 { get; set; }
        public ZoomLevel ZoomLevel06 { get; set; }
        public ZoomLevel ZoomLevel07 { get; set; }
        public ZoomLevel ZoomLevel08 { get; set; }
        public ZoomLevel ZoomLevel09 { get; set; }
        public ZoomLevel ZoomLevel10 { get; set; }
        public ZoomLevel ZoomLevel11 { get; set; }
        public ZoomLevel ZoomLevel12 { get; set; }
        public ZoomLevel ZoomLevel13 { get; set; }
        public ZoomLevel ZoomLevel14 { get; set; }
        public ZoomLevel ZoomLevel15 { get; set; }
        public ZoomLevel ZoomLevel16 { get; set; }
        public ZoomLevel ZoomLevel17 { get; set; }
        public ZoomLevel ZoomLevel18 { get; set; }
        public ZoomLevel ZoomLevel19 { get; set; }
        public ZoomLevel ZoomLevel20 { get; set; }

        public Collection<ZoomLevel> GetZoomLevels() => new Collection<ZoomLevel>(new[]
        {
            ZoomLevel01, ZoomLevel02, ZoomLevel03, ZoomLevel04, ZoomLevel05, ZoomLevel06, ZoomLevel07, ZoomLevel08, ZoomLevel09, ZoomLevel10,
            ZoomLevel11, ZoomLevel12, ZoomLevel13, ZoomLevel14, ZoomLevel15, ZoomLevel16, ZoomLevel17, ZoomLevel18, ZoomLevel19, ZoomLevel20
        });

        /// <summary>
        /// A copy with copies of the zoom levels, so changing a level's scale leaves this set as it is.
        /// </summary>
        public ZoomLevelSet Clone()
        {
            var levels = GetZoomLevels().Select(z => new ZoomLevel(z.Scale)
            {
                Name = z.Name, DefaultPointStyle = z.DefaultPointStyle, DefaultLineStyle = z.DefaultLineStyle,
                DefaultAreaStyle = z.DefaultAreaStyle, DefaultTextStyle = z.DefaultTextStyle, ApplyUntilZoomLevel = z.ApplyUntilZoomLevel
            }).ToArray();
            var clone = new ZoomLevelSet();
            clone.ZoomLevel01 = levels[0]; clone.ZoomLevel02 = levels[1]; clone.ZoomLevel03 = levels[2]; clone.ZoomLevel04 = levels[3];
            clone.ZoomLevel05 = levels[4]; clone.ZoomLevel06 = levels[5]; clone.ZoomLevel07 = levels[6]; clone.ZoomLevel08 = levels[7];
            clone.ZoomLevel09 = levels[8]; clone.ZoomLevel10 = levels[9]; clone.ZoomLevel11 = levels[10]; clone.ZoomLevel12 = levels[11];
            clone.ZoomLevel13 = levels[12]; clone.ZoomLevel14 = levels[13]; clone.ZoomLevel15 = levels[14]; clone.ZoomLevel16 = levels[15];
            clone.ZoomLevel17 = levels[16]; clone.ZoomLevel18 = levels[17]; clone.ZoomLevel19 = levels[18]; clone.ZoomLevel20 = levels[19];
            return clone;
        }

        /// <summary>
        /// The level whose styles apply at the scale: the level nearest the scale, or the styled
        /// level before it whose ApplyUntilZoomLevel reaches it; null when no style applies.
        /// </summary>
        internal ZoomLevel GetZoomLevelForDrawing(double scale)
        {
            var levels = GetZoomLevels();
            var nearest = levels.Select((z, i) => new { Index = i, Diff = Math.Abs(z.Scale - scale) }).OrderBy(z => z.Diff).First().Index;
            for (var i = nearest; i >= 0; i--)
            {
                if (levels[i].HasStyle && (i == nearest || (int)levels[i].ApplyUntilZoomLevel >= nearest + 1))
                    return levels[i];
            }

            return null;
        }
    }
}
