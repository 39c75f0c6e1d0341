// Part of the stand-in for Paint.NET's API (the host that loads the effect), which can't be had
// here: the six built-in effects that the plug-in drives on its own surfaces.
using System;
using System.Drawing;
using System.Linq;
using PaintDotNet.PropertySystem;

namespace PaintDotNet.Effects
{
    /// <summary>What the built-in effects share: settings read from the token, output only inside the rectangles.</summary>
    public abstract class BuiltInEffect : PropertyBasedEffect
    {
        /// <summary>
        /// These built-in effects get no icon and no submenu here. Paint.NET shows its own built-in
        /// effects with icons, under menus such as Blurs and Stylize.
        /// </summary>
        protected BuiltInEffect(string name)
            : base(name, null, null, new EffectOptions { Flags = EffectFlags.Configurable }) { }

        protected static PropertyCollection Collect(params Property[] properties) =>
            new PropertyCollection(properties, Enumerable.Empty<PropertyCollectionRule>());

        protected override void OnRender(Rectangle[] rois, int startIndex, int length)
        {
            for (int i = startIndex; i < startIndex + length; ++i)
            {
                Rectangle rect = Rectangle.Intersect(rois[i], DstArgs.Surface.Bounds);
                if (!rect.IsEmpty) RenderRect(SrcArgs.Surface, DstArgs.Surface, rect);
            }
        }

        protected abstract void RenderRect(Surface src, Surface dst, Rectangle rect);

        /// <summary>Pixels past an edge read as the nearest edge pixel.</summary>
        protected static unsafe ColorBgra GetClamped(Surface s, int x, int y) =>
            *s.GetPointPointerUnchecked(Clamp(x, 0, s.Width - 1), Clamp(y, 0, s.Height - 1));

        protected static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;

        protected static byte ToByte(double v) => (byte)Math.Round(v < 0 ? 0 : v > 255 ? 255 : v);
    }

    /// <summary>An adjustment of each pixel alone; source and destination may be one surface.</summary>
    public abstract class PixelAdjustment : BuiltInEffect
    {
        protected PixelAdjustment(string name) : base(name) { }

        protected abstract ColorBgra Adjust(ColorBgra color);

        protected override unsafe void RenderRect(Surface src, Surface dst, Rectangle rect)
        {
            for (int y = rect.Top; y < rect.Bottom; ++y)
            {
                ColorBgra* s = src.GetPointPointerUnchecked(rect.Left, y);
                ColorBgra* d = dst.GetPointPointerUnchecked(rect.Left, y);
                for (int x = 0; x < rect.Width; ++x) d[x] = Adjust(s[x]);
            }
        }
    }

    /// <summary>A grey relief lit from Angle degrees (counter-clockwise from the right).</summary>
    public sealed class EmbossEffect : BuiltInEffect
    {
        public enum PropertyNames { Angle }

        private double angle;

        public EmbossEffect() : base("Emboss") { }

        protected override PropertyCollection OnCreatePropertyCollection() =>
            Collect(new DoubleProperty(PropertyNames.Angle, 0, -180, 180));

        protected override void OnSetRenderInfo(PropertyBasedEffectConfigToken token, RenderArgs dstArgs, RenderArgs srcArgs)
        {
            angle = token.GetProperty<DoubleProperty>(PropertyNames.Angle).Value;
            base.OnSetRenderInfo(token, dstArgs, srcArgs);
        }

        protected override unsafe void RenderRect(Surface src, Surface dst, Rectangle rect)
        {
            // Each neighbour weighs by how far it lies toward the light; y grows downward.
            double lightX = Math.Cos(angle * Math.PI / 180), lightY = -Math.Sin(angle * Math.PI / 180);
            for (int y = rect.Top; y < rect.Bottom; ++y)
            {
                for (int x = rect.Left; x < rect.Right; ++x)
                {
                    double sum = 0;
                    for (int dy = -1; dy <= 1; ++dy)
                    {
                        for (int dx = -1; dx <= 1; ++dx)
                        {
                            sum += (dx * lightX + dy * lightY) * UnaryPixelOps.Desaturate.Luminance(GetClamped(src, x + dx, y + dy));
                        }
                    }
                    byte grey = ToByte(128 + sum);
                    *dst.GetPointPointerUnchecked(x, y) = ColorBgra.FromBgra(grey, grey, grey, GetClamped(src, x, y).A);
                }
            }
        }
    }

    /// <summary>A blur over Radius pixels, 0..200; 0 copies.</summary>
    public abstract class BlurEffect : BuiltInEffect
    {
        public enum PropertyNames { Radius }

        private readonly int defaultRadius;
        protected int radius;

        protected BlurEffect(string name, int defaultRadius) : base(name)
        {
            this.defaultRadius = defaultRadius;
        }

        protected override PropertyCollection OnCreatePropertyCollection() =>
            Collect(new Int32Property(PropertyNames.Radius, defaultRadius, 0, 200));

        protected override void OnSetRenderInfo(PropertyBasedEffectConfigToken token, RenderArgs dstArgs, RenderArgs srcArgs)
        {
            radius = token.GetProperty<Int32Property>(PropertyNames.Radius).Value;
            base.OnSetRenderInfo(token, dstArgs, srcArgs);
        }
    }

    /// <summary>The mean over a disc of Radius pixels, from running sums along each row.</summary>
    public sealed class UnfocusEffect : BlurEffect
    {
        public UnfocusEffect() : base("Unfocus", 4) { }

        protected override unsafe void RenderRect(Surface src, Surface dst, Rectangle rect)
        {
            int r = radius, left = rect.Left - r, span = rect.Width + 2 * r;
            int top = Math.Max(0, rect.Top - r), bottom = Math.Min(src.Height - 1, rect.Bottom - 1 + r);
            // sums[row][4 * k + c]: channel c summed over the first k pixels from column left.
            var sums = new long[bottom - top + 1][];
            for (int sy = top; sy <= bottom; ++sy)
            {
                long[] row = sums[sy - top] = new long[4 * (span + 1)];
                for (int k = 0; k < span; ++k)
                {
                    ColorBgra c = GetClamped(src, left + k, sy);
                    row[4 * k + 4] = row[4 * k] + c.B;
                    row[4 * k + 5] = row[4 * k + 1] + c.G;
                    row[4 * k + 6] = row[4 * k + 2] + c.R;
                    row[4 * k + 7] = row[4 * k + 3] + c.A;
                }
            }
            int[] halfWidth = Enumerable.Range(0, r + 1).Select(d => (int)Math.Sqrt(r * r - d * d)).ToArray();
            var total = new long[4];
            for (int y = rect.Top; y < rect.Bottom; ++y)
            {
                for (int x = rect.Left; x < rect.Right; ++x)
                {
                    Array.Clear(total, 0, 4);
                    long count = 0;
                    for (int dy = -r; dy <= r; ++dy)
                    {
                        long[] row = sums[Clamp(y + dy, 0, src.Height - 1) - top];
                        int half = halfWidth[Math.Abs(dy)];
                        int from = 4 * (x - half - left), to = 4 * (x + half + 1 - left);
                        for (int c = 0; c < 4; ++c) total[c] += row[to + c] - row[from + c];
                        count += 2 * half + 1;
                    }
                    *dst.GetPointPointerUnchecked(x, y) = ColorBgra.FromBgra(ToByte((double)total[0] / count),
                        ToByte((double)total[1] / count), ToByte((double)total[2] / count), ToByte((double)total[3] / count));
                }
            }
        }
    }

    /// <summary>A Gaussian-weighted mean over Radius pixels, in two one-dimensional passes.</summary>
    public sealed class GaussianBlurEffect : BlurEffect
    {
        public GaussianBlurEffect() : base("Gaussian Blur", 2) { }

        protected override unsafe void RenderRect(Surface src, Surface dst, Rectangle rect)
        {
            int r = radius;
            double sigma = Math.Max(r / 3.0, 0.5);
            double[] weights = Enumerable.Range(-r, 2 * r + 1).Select(i => Math.Exp(-i * i / (2 * sigma * sigma))).ToArray();
            double norm = weights.Sum();
            weights = weights.Select(w => w / norm).ToArray();
            // The horizontal pass, for the rows that the vertical pass reads.
            int rows = rect.Height + 2 * r;
            var across = new double[rows, rect.Width, 4];
            for (int j = 0; j < rows; ++j)
            {
                for (int x = 0; x < rect.Width; ++x)
                {
                    for (int i = -r; i <= r; ++i)
                    {
                        ColorBgra c = GetClamped(src, rect.Left + x + i, rect.Top - r + j);
                        double w = weights[i + r];
                        across[j, x, 0] += w * c.B;
                        across[j, x, 1] += w * c.G;
                        across[j, x, 2] += w * c.R;
                        across[j, x, 3] += w * c.A;
                    }
                }
            }
            var sum = new double[4];
            for (int y = 0; y < rect.Height; ++y)
            {
                for (int x = 0; x < rect.Width; ++x)
                {
                    Array.Clear(sum, 0, 4);
                    for (int i = -r; i <= r; ++i)
                    {
                        for (int c = 0; c < 4; ++c) sum[c] += weights[i + r] * across[y + r + i, x, c];
                    }
                    *dst.GetPointPointerUnchecked(rect.Left + x, rect.Top + y) =
                        ColorBgra.FromBgra(ToByte(sum[0]), ToByte(sum[1]), ToByte(sum[2]), ToByte(sum[3]));
                }
            }
        }
    }

    public sealed class BrightnessAndContrastAdjustment : PixelAdjustment
    {
        public enum PropertyNames { Brightness, Contrast }

        private int brightness, contrast;

        public BrightnessAndContrastAdjustment() : base("Brightness / Contrast") { }

        protected override PropertyCollection OnCreatePropertyCollection() => Collect(
            new Int32Property(PropertyNames.Brightness, 0, -100, 100),
            new Int32Property(PropertyNames.Contrast, 0, -100, 100));

        protected override void OnSetRenderInfo(PropertyBasedEffectConfigToken token, RenderArgs dstArgs, RenderArgs srcArgs)
        {
            brightness = token.GetProperty<Int32Property>(PropertyNames.Brightness).Value;
            contrast = token.GetProperty<Int32Property>(PropertyNames.Contrast).Value;
            base.OnSetRenderInfo(token, dstArgs, srcArgs);
        }

        protected override ColorBgra Adjust(ColorBgra c)
        {
            byte Channel(byte v) => ToByte((v - 128) * (100 + contrast) / 100.0 + 128 + brightness * 255 / 100.0);
            return ColorBgra.FromBgra(Channel(c.B), Channel(c.G), Channel(c.R), c.A);
        }
    }

    /// <summary>Turns the hue, scales the saturation and moves toward white or black.</summary>
    public sealed class HueAndSaturationAdjustment : PixelAdjustment
    {
        public enum PropertyNames { Hue, Saturation, Lightness }

        private int hue, saturation, lightness;

        public HueAndSaturationAdjustment() : base("Hue / Saturation") { }

        protected override PropertyCollection OnCreatePropertyCollection() => Collect(
            new Int32Property(PropertyNames.Hue, 0, -180, 180),
            new Int32Property(PropertyNames.Saturation, 100, 0, 200),
            new Int32Property(PropertyNames.Lightness, 0, -100, 100));

        protected override void OnSetRenderInfo(PropertyBasedEffectConfigToken token, RenderArgs dstArgs, RenderArgs srcArgs)
        {
            hue = token.GetProperty<Int32Property>(PropertyNames.Hue).Value;
            saturation = token.GetProperty<Int32Property>(PropertyNames.Saturation).Value;
            lightness = token.GetProperty<Int32Property>(PropertyNames.Lightness).Value;
            base.OnSetRenderInfo(token, dstArgs, srcArgs);
        }

        protected override ColorBgra Adjust(ColorBgra c)
        {
            // To hue (degrees), saturation and value (0..1), and back.
            double max = Math.Max(c.R, Math.Max(c.G, c.B)), min = Math.Min(c.R, Math.Min(c.G, c.B)), delta = max - min;
            double h = delta == 0 ? 0
                : max == c.R ? 60 * ((c.G - c.B) / delta)
                : max == c.G ? 60 * ((c.B - c.R) / delta + 2)
                : 60 * ((c.R - c.G) / delta + 4);
            h = ((h + hue) % 360 + 360) % 360;
            double s = max == 0 ? 0 : Math.Min(1, delta / max * saturation / 100.0), v = max;
            double chroma = v * s, part = chroma * (1 - Math.Abs(h / 60 % 2 - 1)), m = v - chroma;
            double r, g, b;
            switch ((int)(h / 60))
            {
                case 0: (r, g, b) = (chroma, part, 0); break;
                case 1: (r, g, b) = (part, chroma, 0); break;
                case 2: (r, g, b) = (0, chroma, part); break;
                case 3: (r, g, b) = (0, part, chroma); break;
                case 4: (r, g, b) = (part, 0, chroma); break;
                default: (r, g, b) = (chroma, 0, part); break;
            }
            byte Channel(double value)
            {
                value += m;
                return ToByte(lightness >= 0 ? value + (255 - value) * lightness / 100.0 : value * (100 + lightness) / 100.0);
            }
            return ColorBgra.FromBgra(Channel(b), Channel(g), Channel(r), c.A);
        }
    }

    /// <summary>Desaturates, then tints the grey to a warm brown.</summary>
    public sealed class SepiaEffect : PixelAdjustment
    {
        public enum PropertyNames { }

        public SepiaEffect() : base("Sepia") { }

        protected override PropertyCollection OnCreatePropertyCollection() => Collect();

        protected override ColorBgra Adjust(ColorBgra c)
        {
            // Curves that keep black and white in place and red >= green >= blue between.
            double i = UnaryPixelOps.Desaturate.Luminance(c) / 255.0;
            return ColorBgra.FromBgra(ToByte(255 * Math.Pow(i, 1.25)), ToByte(255 * i), ToByte(255 * Math.Pow(i, 0.8)), c.A);
        }
    }
}
