// Part of the stand-in for Paint.NET's API (the host that loads the effect), which can't be had
// here: per-pixel operations and the layer blend modes.
using System;
using System.Drawing;
using PaintDotNet.Rendering;

namespace PaintDotNet
{
    public abstract class UnaryPixelOp
    {
        public abstract ColorBgra Apply(ColorBgra color);

        public unsafe void Apply(Surface dst, Surface src, Rectangle[] rois, int startIndex, int length)
        {
            for (int i = startIndex; i < startIndex + length; ++i)
            {
                Rectangle rect = Rectangle.Intersect(rois[i], Rectangle.Intersect(dst.Bounds, src.Bounds));
                for (int y = rect.Top; y < rect.Bottom; ++y)
                {
                    ColorBgra* s = src.GetPointPointerUnchecked(rect.Left, y);
                    ColorBgra* d = dst.GetPointPointerUnchecked(rect.Left, y);
                    for (int x = 0; x < rect.Width; ++x) d[x] = Apply(s[x]);
                }
            }
        }
    }

    public static class UnaryPixelOps
    {
        public class Invert : UnaryPixelOp
        {
            public override ColorBgra Apply(ColorBgra c) =>
                ColorBgra.FromBgra((byte)(255 - c.B), (byte)(255 - c.G), (byte)(255 - c.R), c.A);
        }

        public class Desaturate : UnaryPixelOp
        {
            public override ColorBgra Apply(ColorBgra c)
            {
                byte i = Luminance(c);
                return ColorBgra.FromBgra(i, i, i, c.A);
            }

            internal static byte Luminance(ColorBgra c) => (byte)Math.Round(0.299 * c.R + 0.587 * c.G + 0.114 * c.B);
        }
    }

    public abstract class BinaryPixelOp
    {
        /// <summary>Blends rhs, the top, onto lhs, the bottom.</summary>
        public abstract ColorBgra Apply(ColorBgra lhs, ColorBgra rhs);

        public unsafe void Apply(Surface dst, Surface lhs, Surface rhs)
        {
            Rectangle rect = Rectangle.Intersect(dst.Bounds, Rectangle.Intersect(lhs.Bounds, rhs.Bounds));
            for (int y = rect.Top; y < rect.Bottom; ++y)
            {
                ColorBgra* l = lhs.GetPointPointerUnchecked(0, y);
                ColorBgra* r = rhs.GetPointPointerUnchecked(0, y);
                ColorBgra* d = dst.GetPointPointerUnchecked(0, y);
                for (int x = 0; x < rect.Width; ++x) d[x] = Apply(l[x], r[x]);
            }
        }
    }
}

namespace PaintDotNet.Rendering
{
    /// <summary>
    /// This stub has seven blend modes, while Paint.NET's LayerBlendMode also has others, such as
    /// Additive, ColorDodge and Darken, which have no member and so no composition op here.
    /// </summary>
    public enum LayerBlendMode
    {
        Normal,
        Multiply,
        ColorBurn,
        Overlay,
        Difference,
        Lighten,
        Screen,
    }

    public static class LayerBlendModeUtil
    {
        public static BinaryPixelOp CreateCompositionOp(LayerBlendMode mode)
        {
            switch (mode)
            {
                case LayerBlendMode.Normal: return new CompositionOp((b, t) => t);
                case LayerBlendMode.Multiply: return new CompositionOp((b, t) => b * t / 255.0);
                case LayerBlendMode.Difference: return new CompositionOp((b, t) => Math.Abs(b - t));
                case LayerBlendMode.Lighten: return new CompositionOp(Math.Max);
                case LayerBlendMode.Screen: return new CompositionOp((b, t) => 255 - (255 - b) * (255 - t) / 255.0);
                case LayerBlendMode.Overlay:
                    return new CompositionOp((b, t) => b < 128 ? 2 * b * t / 255.0 : 255 - 2 * (255 - b) * (255 - t) / 255.0);
                case LayerBlendMode.ColorBurn:
                    return new CompositionOp((b, t) => t == 0 ? (b == 255 ? 255 : 0) : Math.Max(0, 255 - (255 - b) * 255.0 / t));
                default: throw new ArgumentOutOfRangeException(nameof(mode), mode, "no composition op for this blend mode");
            }
        }

        /// <summary>A per-channel blend function, composited by the two alphas.</summary>
        private sealed class CompositionOp : BinaryPixelOp
        {
            private readonly Func<double, double, double> blend;

            public CompositionOp(Func<double, double, double> blend)
            {
                this.blend = blend;
            }

            public override ColorBgra Apply(ColorBgra lhs, ColorBgra rhs)
            {
                double ab = lhs.A / 255.0, at = rhs.A / 255.0;
                double a = at + ab * (1 - at);
                if (a <= 0) return ColorBgra.Transparent;
                byte Channel(byte b, byte t) =>
                    (byte)Math.Round(Math.Min(255, Math.Max(0, (at * (1 - ab) * t + at * ab * blend(b, t) + (1 - at) * ab * b) / a)));
                return ColorBgra.FromBgra(Channel(lhs.B, rhs.B), Channel(lhs.G, rhs.G), Channel(lhs.R, rhs.R), (byte)Math.Round(a * 255));
            }
        }
    }
}
