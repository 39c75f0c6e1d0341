// Stands in for Paint.NET, the host program that loads the effect, which can't be had here: it
// creates the effect, shows its dialog on request, and renders it onto an image, as the host does.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CreativeTextProEffect;
using PaintDotNet;
using PaintDotNet.Clipboard;
using PaintDotNet.Effects;
using PaintDotNet.PropertySystem;

namespace EffectHost
{
    internal static class Program
    {
        private const string Usage =
            "usage: EffectHost INPUT.png OUTPUT.png [--dialog] [--selection X,Y,W,H] [--clipboard IMAGE] [Name=Value ...]";

        /// <summary>The host's services; the clipboard holds the --clipboard image, or none.</summary>
        private sealed class Services : IServiceProvider, IClipboardService
        {
            private readonly string clipboardImage;

            public Services(string clipboardImage)
            {
                this.clipboardImage = clipboardImage;
            }

            public object GetService(Type serviceType) => serviceType == typeof(IClipboardService) ? this : null;

            /// <summary>
            /// Reads the --clipboard file again on every call, or gives null without that option.
            /// Paint.NET's clipboard service reads the system clipboard instead.
            /// </summary>
            public Surface TryGetSurface() => clipboardImage == null ? null : Load(clipboardImage);
        }

        /// <summary>A usage error: the message is printed and the host exits with 2, writing nothing.</summary>
        private sealed class UsageException : Exception
        {
            public UsageException(string message) : base(message) { }
        }

        [STAThread]
        private static int Main(string[] args)
        {
            try
            {
                return Run(args);
            }
            catch (UsageException e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
        }

        private static int Run(string[] args)
        {
            if (args.Length < 2) throw new UsageException(Usage);
            string input = args[0], output = args[1], clipboard = null, selectionText = null;
            bool dialog = false;
            var settings = new List<string>();
            for (int i = 2; i < args.Length; ++i)
            {
                switch (args[i])
                {
                    case "--dialog": dialog = true; break;
                    case "--selection": selectionText = Next(args, ref i); break;
                    case "--clipboard": clipboard = Next(args, ref i); break;
                    default: settings.Add(args[i]); break;
                }
            }

            using (var effect = new CreativeTextProEffectPlugin())
            {
                var about = typeof(CreativeTextProEffectPlugin).GetCustomAttribute<PluginSupportInfoAttribute>();
                var info = (IPluginSupportInfo)Activator.CreateInstance(about.Type);
                Console.WriteLine($"{effect.SubMenuName} > {effect.Name}, icon {effect.Image.Width}x{effect.Image.Height}; " +
                    $"{about.DisplayName ?? info.DisplayName} {info.Version}, {info.Author}, {info.Copyright}, {info.WebsiteUri}");

                using (Surface src = Load(input))
                using (var dst = new Surface(src.Size))
                {
                    Copy(src, dst);
                    Rectangle selection = selectionText == null ? src.Bounds : ParseSelection(selectionText, src.Bounds);
                    // Only a rectangle can be selected here. In Paint.NET a selection can have any
                    // shape, such as an ellipse or a lasso outline, and the rectangle is just its
                    // bounds.
                    effect.EnvironmentParameters = new EffectEnvironmentParameters(selection, src);
                    effect.Services = new Services(clipboard);

                    var token = new PropertyBasedEffectConfigToken(effect.CreatePropertyCollection());
                    foreach (string setting in settings) Set(token.Properties, setting);
                    if (dialog)
                    {
                        Application.EnableVisualStyles();
                        using (PropertyBasedEffectConfigDialog form = effect.CreateConfigDialog())
                        {
                            form.EffectToken = token;
                            if (form.ShowDialog() != DialogResult.OK) return 1;
                            token = form.EffectToken;
                        }
                    }

                    effect.SetRenderInfo(token, new RenderArgs(dst), new RenderArgs(src));
                    // Renders the selection in bands of at most 64 rows, one after another on this
                    // one thread. Paint.NET instead splits the work into many rectangles and
                    // renders them on several threads at once, so an effect that only works when
                    // called in order may pass here and still fail in Paint.NET.
                    for (int top = selection.Top; top < selection.Bottom; top += 64)
                    {
                        effect.Render(new[] { new Rectangle(selection.Left, top, selection.Width, Math.Min(64, selection.Bottom - top)) }, 0, 1);
                    }
                    Save(dst, output);
                    Console.WriteLine($"wrote {output}, {dst.Width}x{dst.Height}");
                }
            }
            return 0;
        }

        private static string Next(string[] args, ref int i)
        {
            if (i + 1 >= args.Length) throw new UsageException($"{args[i]} needs a value\n{Usage}");
            return args[++i];
        }

        private static Rectangle ParseSelection(string text, Rectangle bounds)
        {
            int[] n = text.Split(',').Select(part => int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : -1).ToArray();
            var selection = n.Length == 4 ? new Rectangle(n[0], n[1], n[2], n[3]) : Rectangle.Empty;
            if (n.Contains(-1) || selection.IsEmpty || !bounds.Contains(selection))
            {
                throw new UsageException($"--selection {text} is not X,Y,W,H inside the {bounds.Width}x{bounds.Height} image");
            }
            return selection;
        }

        /// <summary>Sets Name=Value: a number in the invariant culture, true or false, text, or a choice by name.</summary>
        private static void Set(PropertyCollection props, string setting)
        {
            int eq = setting.IndexOf('=');
            string name = eq < 0 ? setting : setting.Substring(0, eq), text = eq < 0 ? null : setting.Substring(eq + 1);
            if (!Enum.TryParse(name, out CreativeTextProEffectPlugin.PropertyNames key) || !Enum.IsDefined(typeof(CreativeTextProEffectPlugin.PropertyNames), name))
            {
                throw new UsageException($"unknown property {name}");
            }
            Property property = props[key];
            try
            {
                if (text == null) throw new FormatException();
                switch (property)
                {
                    case StaticListChoiceProperty choice:
                        property.Value = choice.ValueChoices.First(c => (c is FontFamily f ? f.Name : c.ToString()) == text);
                        break;
                    case StringProperty _:
                        property.Value = text;
                        break;
                    default:
                        property.Value = property.ValueType == typeof(bool) ? bool.Parse(text)
                            : Convert.ChangeType(text, property.ValueType, CultureInfo.InvariantCulture);
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is ArgumentException || e is OverflowException)
            {
                throw new UsageException($"{text ?? "no value"} does not fit property {name}");
            }
        }

        private static Surface Load(string path)
        {
            Bitmap bitmap;
            try
            {
                bitmap = new Bitmap(path);
            }
            catch (Exception e) when (e is ArgumentException || e is System.IO.IOException)
            {
                throw new UsageException($"can't read the image {path}");
            }
            using (bitmap)
            {
                var surface = new Surface(bitmap.Size);
                surface.CopyFromGdipBitmap(bitmap);
                return surface;
            }
        }

        private static unsafe void Copy(Surface from, Surface to)
        {
            for (int y = 0; y < from.Height; ++y)
            {
                Buffer.MemoryCopy(from.GetPointPointerUnchecked(0, y), to.GetPointPointerUnchecked(0, y), to.Stride, from.Stride);
            }
        }

        private static unsafe void Save(Surface surface, string path)
        {
            using (var bitmap = new Bitmap(surface.Width, surface.Height, PixelFormat.Format32bppArgb))
            {
                BitmapData data = bitmap.LockBits(surface.Bounds, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < surface.Height; ++y)
                {
                    Buffer.MemoryCopy(surface.GetPointPointerUnchecked(0, y), (byte*)data.Scan0 + (long)y * data.Stride, data.Stride, surface.Stride);
                }
                bitmap.UnlockBits(data);
                bitmap.Save(path, ImageFormat.Png);
            }
        }
    }
}
