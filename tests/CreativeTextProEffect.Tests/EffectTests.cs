/*
 * Runs the effect end to end the way its host would and checks the pixels it writes. Run creates
 * the plug-in, wraps the effect's own property collection in a config token and lets each test
 * change settings. It then gives the effect a fresh destination, the source as environment and a
 * clipboard service, and calls SetRenderInfo and Render over the given rectangles. Text, Shape,
 * Object, Stripes and Clipboarded build inputs on top of Run. Pixels, Opaque and Midtones reduce
 * the output to arrays that tests compare whole or check by colour relations. The last two tests
 * do not render: they inspect the config dialog and the read-only rules directly.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using CreativeTextProEffect;
using PaintDotNet;
using PaintDotNet.Clipboard;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using Xunit;
using Names = CreativeTextProEffect.CreativeTextProEffectPlugin.PropertyNames;
using Variation = CreativeTextProEffect.CreativeTextProEffectPlugin.VariationOptions;

namespace CreativeTextProEffect.Tests
{
    public class EffectTests
    {
        /// <summary>The clipboard as the host hands it over: a new surface each time, or null.</summary>
        private sealed class Clipboard : IClipboardService, IServiceProvider
        {
            /// <summary>
            /// A null factory stands for an empty clipboard: TryGetSurface then returns null
            /// through the null-conditional call, and a non-null factory hands out a new surface on
            /// each call.
            /// </summary>
            private readonly Func<Surface> image;
            public Clipboard(Func<Surface> image) { this.image = image; }
            public Surface TryGetSurface() => image?.Invoke();
            /// <summary>
            /// The helper answers only for IClipboardService; any other requested type gives null,
            /// so the effect finds no other service through it.
            /// </summary>
            public object GetService(Type serviceType) => serviceType == typeof(IClipboardService) ? this : null;
        }

        /// <summary>Drives the effect as the host does and returns the destination.</summary>
        private static Surface Run(Surface src, Action<PropertyBasedEffectConfigToken> settings,
            Func<Surface> clipboard = null, Rectangle[] rois = null)
        {
            // The effect is disposed when Run returns; the destination it returns was created here
            // in Run, not by the effect.
            using (var effect = new CreativeTextProEffectPlugin())
            {
                // Settings act on a token over the effect's own collection, so each value must
                // have the type that property declares, e.g. FontSize takes the int 40 and Zoom
                // and LightAngle take doubles.
                var token = new PropertyBasedEffectConfigToken(effect.CreatePropertyCollection());
                settings(token);
                // A new Surface is zero-filled, so any pixel the render leaves alone reads as
                // transparent black; EmptyTextRendersNothing relies on this.
                var dst = new Surface(src.Size);
                // The whole source rectangle is passed as the environment's bounds, with the
                // source itself as the image.
                effect.EnvironmentParameters = new EffectEnvironmentParameters(src.Bounds, src);
                effect.Services = new Clipboard(clipboard);
                // Environment and clipboard are already in place when SetRenderInfo and Render
                // run.
                effect.SetRenderInfo(token, new RenderArgs(dst), new RenderArgs(src));
                // Without rois the render covers the source in one rectangle;
                // RenderingInBandsEqualsRenderingWhole passes several instead.
                rois ??= new[] { src.Bounds };
                effect.Render(rois, 0, rois.Length);
                return dst;
            }
        }

        private static Surface Text(string text, Action<PropertyBasedEffectConfigToken> more = null, Rectangle[] rois = null)
        {
            // A transparent 160×70 source with font size 40; more runs last, so it can override
            // either setting.
            return Run(new Surface(160, 70), token =>
            {
                token.SetPropertyValue(Names.TextVar, text);
                token.SetPropertyValue(Names.FontSize, 40);
                more?.Invoke(token);
            }, rois: rois);
        }

        /// <summary>An opaque grey square in the middle of a transparent image, or opaque all over.</summary>
        private static Surface Shape(bool whole = false)
        {
            // Rectangle(12, 12, 24, 24) covers pixels 12 to 35 on both axes, so the centre (24,
            // 24) and the probes at x = 13 and x = 34 lie inside the square.
            var src = new Surface(48, 48);
            src.Fill(whole ? src.Bounds : new Rectangle(12, 12, 24, 24), ColorBgra.FromBgra(90, 120, 150, 255));
            return src;
        }

        private static Surface Object(Action<PropertyBasedEffectConfigToken> more, Surface src = null, Func<Surface> clipboard = null)
        {
            return Run(src ?? Shape(), token =>
            {
                // Object is switched on before more runs, so more can still change every other
                // setting; src defaults to a new Shape().
                token.SetPropertyValue(Names.Object, true);
                more(token);
            }, clipboard);
        }

        /// <summary>
        /// Pixels are read row by row through the bounds-checked indexer, so two surfaces of the
        /// same size compare pixel for pixel with Assert.Equal.
        /// </summary>
        private static ColorBgra[] Pixels(Surface s) =>
            (from y in Enumerable.Range(0, s.Height) from x in Enumerable.Range(0, s.Width) select s[x, y]).ToArray();

        /// <summary>
        /// Only fully opaque pixels count, which drops partly covered edge pixels.
        /// </summary>
        private static ColorBgra[] Opaque(Surface s) => Pixels(s).Where(p => p.A == 255).ToArray();

        /// <summary>The opaque pixels that the relief leaves short of black and white, where a tint shows.</summary>
        private static ColorBgra[] Midtones(Surface s)
        {
            // Keeps green strictly between 16 and 240, i.e. 17 to 239.
            ColorBgra[] mid = Opaque(s).Where(p => p.G > 16 && p.G < 240).ToArray();
            // Failing on an empty set keeps the callers' Assert.All from passing on no pixels at
            // all.
            Assert.NotEmpty(mid);
            return mid;
        }

        [Fact]
        public void LoadingGivesNameSubmenuIconAndSupportInfo()
        {
            using (var effect = new CreativeTextProEffectPlugin())
            {
                Assert.Equal("Creative Text Pro", effect.Name);
                Assert.Equal("Text Formations", effect.SubMenuName);
                Assert.Equal(new Size(16, 16), effect.Image.Size);
                Assert.Equal(EffectFlags.Configurable, effect.Options.Flags);
            }
            var attribute = typeof(CreativeTextProEffectPlugin).GetCustomAttribute<PluginSupportInfoAttribute>();
            // Activator.CreateInstance needs the attribute's type to have a public parameterless
            // constructor.
            var info = (IPluginSupportInfo)Activator.CreateInstance(attribute.Type);
            Assert.Equal("Creative Text Pro", info.DisplayName);
            Assert.Equal("by Alex Marlow and Sam Ridley", info.Author);
            Assert.Equal("Copyright ©2022", info.Copyright);
            Assert.Equal(new Version(6, 0, 0, 0), info.Version);
        }

        [Fact]
        public void TextIsShadedAndOpaqueOnlyOnItsGlyphs()
        {
            Surface dst = Text("Hi");
            ColorBgra[] glyph = Opaque(dst);
            Assert.NotEmpty(glyph);
            // Glyph pixels with both a high and a low red show the text is shaded rather than one
            // flat colour.
            Assert.Contains(glyph, p => p.R > 160);
            Assert.Contains(glyph, p => p.R < 96);
            // Right of the two letters, and the bottom row, lie outside the glyphs.
            Assert.All(Enumerable.Range(0, dst.Height), y => Assert.Equal(0, dst[dst.Width - 1, y].A));
            // "Hi" at size 40 must leave the last column and the last row of the 160×70 surface
            // fully transparent.
            Assert.All(Enumerable.Range(0, dst.Width), x => Assert.Equal(0, dst[x, dst.Height - 1].A));
        }

        [Fact]
        public void EmptyTextRendersNothing()
        {
            // With no text every pixel keeps the zero-filled destination's alpha of 0.
            Assert.All(Pixels(Text("")), p => Assert.Equal(0, p.A));
        }

        [Fact]
        public void ObjectKeepsTheSourceAlphaAndIsRaised()
        {
            Surface src = Shape();
            // LightAngle is set with 0d because the property holds a double, not an int.
            Surface dst = Object(token => token.SetPropertyValue(Names.LightAngle, 0d), src);
            // Alpha is compared pixel for pixel, so relief may change colours but never coverage.
            Assert.Equal(Pixels(src).Select(p => p.A), Pixels(dst).Select(p => p.A));
            // Lit from the right: the right slope faces the light, the left one turns away.
            Assert.True(dst[34, 24].R > 160, dst[34, 24].ToString());
            // x = 13 is just inside the square's left edge and x = 34 just inside its right edge.
            Assert.True(dst[13, 24].R < 96, dst[13, 24].ToString());
            // The flat centre, away from both slopes, stays near a mid red of 120 to 136.
            Assert.InRange(dst[24, 24].R, 120, 136);
        }

        [Fact]
        public void EveryBitmapTextureRenders()
        {
            // Takes every variation from CopperPipe up to but not including Clipboard, leaving out
            // Gold, which GoldTintsTheRelief covers.
            var textures = Enum.GetValues(typeof(Variation)).Cast<Variation>()
                .Where(v => v >= Variation.CopperPipe && v < Variation.Clipboard && v != Variation.Gold);
            // The count of 45 pins the enum's layout: adding, removing or reordering members in
            // that range fails here.
            Assert.Equal(45, textures.Count());
            foreach (Variation texture in textures)
            {
                Surface dst = Object(token => token.SetPropertyValue(Names.Variation, texture));
                // The centre pixel lies inside the square, so each texture must leave it opaque.
                Assert.Equal(255, dst[24, 24].A);
            }
        }

        [Fact]
        public void GoldTintsTheRelief()
        {
            // Gold must push red and green above blue in every midtone, i.e. a warm tint.
            Assert.All(Midtones(Object(token => token.SetPropertyValue(Names.Variation, Variation.Gold))),
                p => Assert.True(p.R > p.B && p.G > p.B, p.ToString()));
        }

        [Fact]
        public void BlendModeAtAmountZeroEqualsNone()
        {
            // No settings besides Object, i.e. the defaults, form the baseline.
            Surface none = Object(token => { });
            Surface dark = Object(token =>
            {
                token.SetPropertyValue(Names.Variation, Variation.Dark);
                // A blend mode at 0 percent must leave every pixel exactly as in the baseline.
                token.SetPropertyValue(Names.VariationPct, 0);
            });
            Assert.Equal(Pixels(none), Pixels(dark));
        }

        /// <summary>Black and white bands four rows high, across the whole width.</summary>
        private static Surface Stripes()
        {
            var stripes = new Surface(32, 32);
            for (int y = 0; y < 32; ++y)
            {
                // y / 4 % 2 alternates every four rows: rows 0–3 black, 4–7 white, 8–11 black;
                // e.g. y = 5 gives 5 / 4 = 1, odd, so white.
                stripes.Fill(new Rectangle(0, y, 32, 1), y / 4 % 2 == 0 ? ColorBgra.Black : ColorBgra.White);
            }
            return stripes;
        }

        /// <summary>
        /// The clipboard variation is applied over a fully opaque shape, so every pixel carries
        /// texture; a null clipboard means an empty one.
        /// </summary>
        private static Surface Clipboarded(bool rotate, Func<Surface> clipboard, double zoom = 1) => Object(token =>
        {
            token.SetPropertyValue(Names.Variation, Variation.Clipboard);
            token.SetPropertyValue(Names.RotateVariation, rotate);
            token.SetPropertyValue(Names.Zoom, zoom);
        }, Shape(whole: true), clipboard);

        [Fact]
        public void ClipboardImageTexturesTheRelief()
        {
            Surface plain = Clipboarded(false, Stripes);
            // Rows 1 and 5 lie in a black and a white band, so they differ, while columns 1 and 5
            // on row 20 lie in one band, so they match.
            Assert.NotEqual(plain[20, 1].R, plain[20, 5].R);
            Assert.Equal(plain[1, 20].R, plain[5, 20].R);

            Surface rotated = Clipboarded(true, Stripes);
            // Rotated, the bands must run the other way: now the columns differ and the rows
            // match.
            Assert.NotEqual(rotated[1, 20].R, rotated[5, 20].R);
            Assert.Equal(rotated[20, 1].R, rotated[20, 5].R);

            // Zoom 0.5 samples every second row, so the bands come out half as high.
            Assert.Equal(plain[20, 1].R, plain[20, 3].R);
            // At zoom 1 rows 1 and 3 both lie in the first black band (rows 0–3) and match;
            // halving the bands' height must put them in different bands.
            Surface zoomed = Clipboarded(false, Stripes, 0.5);
            Assert.NotEqual(zoomed[20, 1].R, zoomed[20, 3].R);
        }

        [Fact]
        public void EmptyClipboardEqualsNone()
        {
            Surface none = Object(token => { }, Shape(whole: true));
            // With a null factory TryGetSurface returns null, and the clipboard choice must then
            // render exactly as no variation on the same opaque shape.
            Assert.Equal(Pixels(none), Pixels(Clipboarded(false, null)));
        }

        [Fact]
        public void AddColorGivesSepiaThatHueTurns()
        {
            Surface sepia = Object(token => token.SetPropertyValue(Names.AddColor, true));
            // Add color on default settings must make every midtone redder than it is blue.
            Assert.All(Midtones(sepia), p => Assert.True(p.R > p.B, p.ToString()));

            Surface turned = Object(token =>
            {
                token.SetPropertyValue(Names.AddColor, true);
                // A hue turn of 180 must reverse that relation, making blue exceed red.
                token.SetPropertyValue(Names.ColorAdjust, 180);
            });
            Assert.All(Midtones(turned), p => Assert.True(p.B > p.R, p.ToString()));

            // Add color is ignored for the choices that do not offer it, such as solid Gold.
            Surface gold = Object(token => token.SetPropertyValue(Names.Variation, Variation.Gold));
            // Gold rendered with and without Add color must match pixel for pixel.
            Assert.Equal(Pixels(gold), Pixels(Object(token =>
            {
                token.SetPropertyValue(Names.Variation, Variation.Gold);
                token.SetPropertyValue(Names.AddColor, true);
            })));
        }

        [Fact]
        public void SaturationZeroTurnsCopperGrey()
        {
            Surface grey = Object(token =>
            {
                token.SetPropertyValue(Names.Variation, Variation.Copper);
                token.SetPropertyValue(Names.SatAdjust, 0);
            });
            // With saturation 0 every opaque pixel must have equal red, green and blue.
            Assert.All(Opaque(grey), p => Assert.True(p.R == p.G && p.G == p.B, p.ToString()));
        }

        [Fact]
        public void RenderingInBandsEqualsRenderingWhole()
        {
            Action<PropertyBasedEffectConfigToken> settings = token => token.SetPropertyValue(Names.AddColor, true);
            Surface whole = Text("Hi", settings);
            // Four bands of 18 rows: 0–17, 18–35, 36–53 and 54–69, the last cut to Math.Min(18, 70
            // − 54) = 16, so they cover the 70 rows exactly once.
            Rectangle[] bands = Enumerable.Range(0, 4).Select(i => new Rectangle(0, i * 18, 160, Math.Min(18, 70 - i * 18))).ToArray();
            // Banded output must equal the whole render, so no pixel may depend on which rectangle
            // or call renders it.
            Assert.Equal(Pixels(whole), Pixels(Text("Hi", settings, bands)));
        }

        [Fact]
        public void ConfigUIHoldsFourTabsInTheEffectsOrder()
        {
            using (var effect = new CreativeTextProEffectPlugin())
            {
                // The cast fails the test unless the dialog's root is a tab container.
                var ui = (TabContainerControlInfo)effect.CreateConfigUI(effect.CreatePropertyCollection());
                var tabs = ui.ChildControls.Cast<TabPageControlInfo>().ToArray();
                // Tab titles are checked in order, not just as a set.
                Assert.Equal(new[] { "Text", "Shadow Direction", "Texture", "Color Adjustments" }, tabs.Select(tab => tab.Text));
                var expected = new[]
                {
                    new[] { Names.TextVar, Names.FontName, Names.FontSize, Names.Object },
                    new[] { Names.LightAngle, Names.BlurAmt, Names.Soft },
                    new[] { Names.Variation, Names.VariationPct, Names.Zoom, Names.RotateVariation },
                    new[] { Names.AddColor, Names.ColorAdjust, Names.SatAdjust },
                };
                // Each tab's controls are checked in order, and each property name is cast to the
                // Names enum, so every name must be one of its values.
                Assert.Equal(expected, tabs.Select(tab => tab.ChildControls.Cast<PropertyControlInfo>().Select(c => (Names)c.Property.Name).ToArray()));
                // The window title is read from the collection that CreateWindowProperties
                // returns.
                Assert.Equal("Creative Text Pro v6.0", effect.CreateWindowProperties()[ControlInfoPropertyNames.WindowTitle].Value);
            }
        }

        [Fact]
        public void RulesGreyWhatTheChoiceDoesNotUse()
        {
            using (var effect = new CreativeTextProEffectPlugin())
            {
                var props = effect.CreatePropertyCollection();
                // Under default settings the variation percent starts greyed.
                Assert.True(props[Names.VariationPct].ReadOnly);

                // Setting Value raises ValueChanged, which makes the collection apply the rules
                // again, so ReadOnly can be checked right after each assignment.
                props[Names.Variation].Value = Variation.Zebra;
                Assert.False(props[Names.ColorAdjust].ReadOnly);
                Assert.False(props[Names.SatAdjust].ReadOnly);

                props[Names.Variation].Value = Variation.Copper;
                // Copper greys the hue adjustment but leaves saturation open; Zebra leaves both
                // open.
                Assert.True(props[Names.ColorAdjust].ReadOnly);
                Assert.False(props[Names.SatAdjust].ReadOnly);

                props[Names.Object].Value = true;
                // Switching to Object greys all three text inputs.
                Assert.All(new[] { Names.TextVar, Names.FontName, Names.FontSize }, name => Assert.True(props[name].ReadOnly));
            }
        }
    }
}
