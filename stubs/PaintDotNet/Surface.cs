// Part of the stand-in for Paint.NET's API (the host that loads the effect), which can't be had
// here: pixels, surfaces and GDI+ drawing into them.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace PaintDotNet
{
    /// <summary>A 32-bit pixel, laid out B, G, R, A as a 32-bpp ARGB GDI+ row is.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ColorBgra
    {
        public byte B;
        public byte G;
        public byte R;
        public byte A;

        public static ColorBgra FromBgra(byte b, byte g, byte r, byte a)
        {
            return new ColorBgra { B = b, G = g, R = r, A = a };
        }

        public static ColorBgra Transparent => FromBgra(0, 0, 0, 0);
        public static ColorBgra Black => FromBgra(0, 0, 0, 255);
        public static ColorBgra White => FromBgra(255, 255, 255, 255);

        public static implicit operator Color(ColorBgra c) => Color.FromArgb(c.A, c.R, c.G, c.B);

        public override string ToString() => $"B={B} G={G} R={R} A={A}";
    }

    public struct TupleStruct<T1, T2>
    {
        public T1 First;
        public T2 Second;

        public TupleStruct(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }
    }

    /// <summary>A bitmap in unmanaged, zero-filled memory that does not move.</summary>
    public unsafe sealed class Surface : IDisposable
    {
        private IntPtr scan0;

        public int Width { get; }
        public int Height { get; }
        public int Stride => Width * 4;
        public Size Size => new Size(Width, Height);
        public Rectangle Bounds => new Rectangle(0, 0, Width, Height);
        internal IntPtr Scan0 => scan0;

        public Surface(Size size) : this(size.Width, size.Height) { }

        public Surface(int width, int height)
        {
            if (width <= 0 || height <= 0) throw new ArgumentOutOfRangeException(nameof(width), "a surface needs a positive size");
            Width = width;
            Height = height;
            long bytes = (long)Stride * height;
            scan0 = Marshal.AllocHGlobal(new IntPtr(bytes));
            byte* p = (byte*)scan0;
            for (long i = 0; i < bytes; ++i) p[i] = 0;
        }

        public ColorBgra* GetPointPointerUnchecked(int x, int y)
        {
            return (ColorBgra*)((byte*)scan0 + (long)y * Stride) + x;
        }

        public ColorBgra this[int x, int y]
        {
            get
            {
                if (!Bounds.Contains(x, y)) throw new ArgumentOutOfRangeException(nameof(x), $"({x}, {y}) lies outside the surface");
                return *GetPointPointerUnchecked(x, y);
            }
            set
            {
                if (!Bounds.Contains(x, y)) throw new ArgumentOutOfRangeException(nameof(x), $"({x}, {y}) lies outside the surface");
                *GetPointPointerUnchecked(x, y) = value;
            }
        }

        public void Fill(ColorBgra color) => Fill(Bounds, color);

        public void Fill(Rectangle rect, ColorBgra color)
        {
            rect.Intersect(Bounds);
            for (int y = rect.Top; y < rect.Bottom; ++y)
            {
                ColorBgra* p = GetPointPointerUnchecked(rect.Left, y);
                for (int x = 0; x < rect.Width; ++x) p[x] = color;
            }
        }

        /// <summary>The bilinear mix of the four nearest pixels; coordinates wrap, so the surface tiles.</summary>
        public ColorBgra GetBilinearSampleWrapped(float x, float y)
        {
            double fx = x - Math.Floor(x), fy = y - Math.Floor(y);
            int x0 = Wrap((long)Math.Floor(x), Width), y0 = Wrap((long)Math.Floor(y), Height);
            int x1 = (x0 + 1) % Width, y1 = (y0 + 1) % Height;
            ColorBgra p00 = *GetPointPointerUnchecked(x0, y0), p10 = *GetPointPointerUnchecked(x1, y0);
            ColorBgra p01 = *GetPointPointerUnchecked(x0, y1), p11 = *GetPointPointerUnchecked(x1, y1);
            byte Mix(byte a, byte b, byte c, byte d) =>
                (byte)Math.Round((a * (1 - fx) + b * fx) * (1 - fy) + (c * (1 - fx) + d * fx) * fy);
            return ColorBgra.FromBgra(Mix(p00.B, p10.B, p01.B, p11.B), Mix(p00.G, p10.G, p01.G, p11.G),
                Mix(p00.R, p10.R, p01.R, p11.R), Mix(p00.A, p10.A, p01.A, p11.A));
        }

        private static int Wrap(long v, int size) => (int)(((v % size) + size) % size);

        /// <summary>Copies the bitmap's pixels, straight alpha, in from (0,0).</summary>
        public void CopyFromGdipBitmap(Bitmap bitmap)
        {
            int w = Math.Min(Width, bitmap.Width), h = Math.Min(Height, bitmap.Height);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < h; ++y)
                {
                    Buffer.MemoryCopy((byte*)data.Scan0 + (long)y * data.Stride, GetPointPointerUnchecked(0, y), (long)w * 4, (long)w * 4);
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        public void Dispose()
        {
            if (scan0 != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(scan0);
                scan0 = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }

        ~Surface()
        {
            Dispose();
        }
    }

    /// <summary>A surface to render into, with a GDI+ Graphics that draws straight into its memory.</summary>
    public class RenderArgs : IDisposable
    {
        private Bitmap bitmap;

        public Surface Surface { get; }

        public RenderArgs(Surface surface)
        {
            Surface = surface;
        }

        /// <summary>
        /// Premultiplied, because libgdiplus writes drawing into caller memory at once only in that
        /// format; for the black and opaque drawing of the effect, the values are the same.
        /// </summary>
        public Graphics Graphics
        {
            get
            {
                bitmap ??= new Bitmap(Surface.Width, Surface.Height, Surface.Stride, PixelFormat.Format32bppPArgb, Surface.Scan0);
                return Graphics.FromImage(bitmap);
            }
        }

        /// <summary>Frees the bitmap that Graphics draws through; the surface stays the caller's.</summary>
        public void Dispose()
        {
            bitmap?.Dispose();
            bitmap = null;
        }
    }
}
