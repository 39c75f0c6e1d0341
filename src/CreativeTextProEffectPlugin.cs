/*
 * Renders text, or the current layer's own pixels, as an embossed relief, then tints or textures
 * it. OnSetRenderInfo copies the dialog settings into fields, works out which color passes are
 * needed and calls PreRender. PreRender fills the shared surfaces: txt gets black text on white or
 * a darkened gray copy of the source, wrk gets a blurred version of that, and txt is then
 * overwritten with an emboss of wrk. OnRender hands each region to Render. Render redraws the text
 * mask into wrk, blends the relief with a solid color, an embedded texture or the clipboard image,
 * takes alpha from the mask or the source, and runs sepia and hue/saturation in place on the
 * destination. PreRender must finish before any Render call, because Render reads txt,
 * imageSurface and clipboardSurface and reuses wrk as the text mask.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using PaintDotNet;
using PaintDotNet.AppModel;
using PaintDotNet.Clipboard;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;
using PaintDotNet.Rendering;

namespace CreativeTextProEffect
{
    /// <summary>
    /// The support-info type supplies plugin details to the host, and DisplayName sets the name
    /// shown for the plugin.
    /// </summary>
    [PluginSupportInfo(typeof(PluginSupportInfo), DisplayName = "Creative Text Pro")]
    public class CreativeTextProEffectPlugin : PropertyBasedEffect
    {
        #region Plugin Metadata
        public static string StaticName => "Creative Text Pro";
        /// <summary>
        /// Each read builds a new Bitmap from the embedded resource, so a caller that keeps the
        /// image owns it; the constructor passes it to the base class once.
        /// </summary>
        public static Image StaticIcon
        {
            get
            {
                return new Bitmap(typeof(CreativeTextProEffectPlugin), "CreativeTextPro.png");
            }
        }
        public static string SubmenuName => "Text Formations";
        #endregion

        #region Properties
        /// <summary>
        /// When true, the relief is built from the source layer's pixels and its alpha is kept;
        /// when false, the text is drawn and its anti-aliased coverage becomes the output alpha.
        /// </summary>
        private bool ObjectInstead;
        /// <summary>
        /// These initializers only matter before the first OnSetRenderInfo, which overwrites every
        /// setting field from the token; FontSize, for example, starts at 108 here but the dialog
        /// default is 86.
        /// </summary>
        private string TextVar = "Enter your text here";
        private FontFamily fontFamily = new FontFamily("Arial");
        private int FontSize = 108;
        private double LightAngle = -45;
        private bool soft;
        private int blurAmt = 4;
        /// <summary>
        /// Holds the VariationOptions value as a number from 0 to 53, so every range test and
        /// switch below depends on the enum's numeric order.
        /// </summary>
        private byte variation = 0;
        private int variationPct = 75;
        private bool rotate = false;
        /// <summary>
        /// Holds the reciprocal of the Zoom slider, not the slider value, so it ranges from 0.8
        /// (slider 1.25) to 10 (slider 0.1).
        /// </summary>
        private double Zoom = 1;
        private bool addColor = false;
        private int colorAdjust = 0;
        private int satAdjust = 100;
        /// <summary>
        /// The text actually drawn: TextVar, with an empty string replaced by a single space so the
        /// draw calls always get some text.
        /// </summary>
        private string theText;

        /// <summary>
        /// Scratch surface the size of the source; PreRender uses it for the gray copy and the blur
        /// output, and Render then reuses it to hold the drawn text as an alpha mask.
        /// </summary>
        private Surface wrk = null;
        /// <summary>
        /// Holds the embossed relief that Render reads pixel by pixel; filled only in PreRender.
        /// </summary>
        private Surface txt = null;
        /// <summary>
        /// A 278×278 texture surface, created once on the first texture variation and refilled from
        /// an embedded PNG whenever one is chosen.
        /// </summary>
        private Surface imageSurface = null;
        /// <summary>
        /// Image taken from the clipboard for the Clipboard variation; it can be null when the
        /// clipboard has no image, and Render then leaves the relief untextured.
        /// </summary>
        private Surface clipboardSurface = null;

        /// <summary>
        /// Set in OnSetRenderInfo and read by PreRender (hue and saturation values) and Render
        /// (which post passes to run).
        /// </summary>
        private bool NeedColorAdded;
        private bool NeedHueAdjust;
        private bool NeedSatAdjust;

        /// <summary>
        /// Each collection is rebuilt from its effect on every PreRender call and only used to make
        /// that pass's config token.
        /// </summary>
        private PropertyCollection embossProps;
        private PropertyCollection unfocusProps;
        private PropertyCollection gaussianblurProps;
        private PropertyCollection contrastProps;
        private PropertyCollection saturationProps;
        private PropertyCollection sepiaProps;

        /// <summary>
        /// The numeric values only identify properties; the dialog order comes from the tab layout
        /// in OnCreateConfigUI.
        /// </summary>
        public enum PropertyNames
        {
            Object = 0,
            TextVar = 1,
            FontName = 2,
            FontSize = 3,
            LightAngle = 4,
            Soft = 5,
            BlurAmt = 6,
            Variation = 7,
            VariationPct = 8,
            Zoom = 9,
            AddColor = 10,
            ColorAdjust = 11,
            SatAdjust = 12,
            RotateVariation = 13,
            TabContainer = 14,
        }

        /// <summary>
        /// The numeric order is relied on: values 0–5 are blend-only, Copper (6) and Gold (13) are
        /// solid colors, 7–52 load textures, and 53 uses the clipboard. Inserting a member shifts
        /// the range checks in PreRender and OnSetRenderInfo.
        /// </summary>
        public enum VariationOptions
        {
            Normal = 0,
            Subtle = 1,
            Dark = 2,
            Chrome = 3,
            Light = 4,
            Bright = 5,
            Copper = 6,
            CopperPipe = 7,
            Copper1 = 8,
            Copper2 = 9,
            Copper3 = 10,
            Brass = 11,
            Brass1 = 12,
            Gold = 13,
            GoldShiny = 14,
            GoldGlitter = 15,
            GoldFoil = 16,
            Rust1 = 17,
            Rust2 = 18,
            Rust3 = 19,
            DiamondPlate1 = 20,
            DiamondPlate2 = 21,
            Cement = 22,
            Concrete = 23,
            Stipple = 24,
            Hammered = 25,
            Mottled = 26,
            Galvanized = 27,
            Glass1 = 28,
            Glass2 = 29,
            Rock1 = 30,
            Rock2 = 31,
            Rock3 = 32,
            Rock4 = 33,
            Rock5 = 34,
            Rock6 = 35,
            Marble1 = 36,
            Marble2 = 37,
            WoodLight = 38,
            WoodDark = 39,
            Leopard = 40,
            Tiger = 41,
            Zebra = 42,
            Snake1 = 43,
            Snake2 = 44,
            Snake3 = 45,
            Snake4 = 46,
            Turtle = 47,
            TortoiseShell = 48,
            Splatter = 49,
            CandyCane = 50,
            Peppermint = 51,
            Check = 52,
            Clipboard = 53,
        }
        #endregion

        #region Effects
        /// <summary>
        /// Built-in effects driven as sub-effects: PreRender configures each one with a token and
        /// explicit surfaces, then calls Render directly on them.
        /// </summary>
        private EmbossEffect embossEffect = new EmbossEffect();
        private UnfocusEffect unfocusEffect = new UnfocusEffect();
        private GaussianBlurEffect gaussianblurEffect = new GaussianBlurEffect();
        private BrightnessAndContrastAdjustment contrastEffect = new BrightnessAndContrastAdjustment();
        private HueAndSaturationAdjustment saturationEffect = new HueAndSaturationAdjustment();
        private SepiaEffect sepiaEffect = new SepiaEffect();
        #endregion

        #region Pixel Ops
        /// <summary>
        /// Per-pixel operators shared by all render calls; the binary ops are Paint.NET layer blend
        /// modes, applied as Apply(lhs, rhs), which composites rhs over lhs with that mode.
        /// </summary>
        private UnaryPixelOp invertOp = new UnaryPixelOps.Invert();
        private UnaryPixelOp desaturateOp = new UnaryPixelOps.Desaturate();
        private BinaryPixelOp multiplyOp = LayerBlendModeUtil.CreateCompositionOp(LayerBlendMode.Multiply);
        private BinaryPixelOp differenceOp = LayerBlendModeUtil.CreateCompositionOp(LayerBlendMode.Difference);
        private BinaryPixelOp lightenOp = LayerBlendModeUtil.CreateCompositionOp(LayerBlendMode.Lighten);
        private BinaryPixelOp overlayOp = LayerBlendModeUtil.CreateCompositionOp(LayerBlendMode.Overlay);
        private BinaryPixelOp screenOp = LayerBlendModeUtil.CreateCompositionOp(LayerBlendMode.Screen);
        private BinaryPixelOp colorburnOp = LayerBlendModeUtil.CreateCompositionOp(LayerBlendMode.ColorBurn);
        private BinaryPixelOp normalOp = LayerBlendModeUtil.CreateCompositionOp(LayerBlendMode.Normal);
        #endregion

        /// <summary>
        /// Configurable makes the host show the dialog built by OnCreateConfigUI before rendering.
        /// </summary>
        public CreativeTextProEffectPlugin()
            : base(StaticName, StaticIcon, SubmenuName, new EffectOptions { Flags = EffectFlags.Configurable })
        {
        }

        /// <summary>
        /// Builds the settings and the rules that lock controls which have no effect for the
        /// current choices; the rules follow the same variation groups that OnSetRenderInfo and
        /// Render use.
        /// </summary>
        protected override PropertyCollection OnCreatePropertyCollection()
        {

            // The StringProperty allows up to 32767 characters; its default text differs from the
            // TextVar field initializer, and the property value wins after OnSetRenderInfo.
            List<Property> props = new List<Property>
            {
                new BooleanProperty(PropertyNames.Object, false),
                new StringProperty(PropertyNames.TextVar, "Enter text here", 32767),
            };

            // Reads the installed families and disposes the collection at once; the list offered
            // to the user comes from FontUtil.UsableFontFamilies on the next line.
            using (InstalledFontCollection installedFonts = new InstalledFontCollection())
            {
                _ = installedFonts.Families;
            }


            // The default choice is the index FontUtil reports for Arial; the chosen value is read
            // back as a FontFamily in OnSetRenderInfo.
            props.Add(new StaticListChoiceProperty(PropertyNames.FontName, FontUtil.UsableFontFamilies, FontUtil.FindFontIndex("Arial"), false));
            // Point size from 10 to 500, passed straight to the Font constructor in PreRender and
            // Render.
            props.Add(new Int32Property(PropertyNames.FontSize, 86, 10, 500));
            props.Add(new Int32Property(PropertyNames.BlurAmt, 4, 0, 50));
            props.Add(new DoubleProperty(PropertyNames.LightAngle, -45, -180, 180));
            props.Add(new BooleanProperty(PropertyNames.Soft, false));
            // Builds one choice per VariationOptions member; OnSetRenderInfo casts the chosen
            // value through int to byte.
            props.Add(StaticListChoiceProperty.CreateForEnum<VariationOptions>(PropertyNames.Variation, VariationOptions.Normal, false));
            props.Add(new Int32Property(PropertyNames.VariationPct, 75, 0, 100));
            // The third argument true here and on the Zoom, ColorAdjust and SatAdjust properties
            // marks them as starting read-only until a rule below enables them.
            props.Add(new BooleanProperty(PropertyNames.RotateVariation, false, true));
            // The slider goes from 0.1 to 1.25, and OnSetRenderInfo stores its reciprocal; smaller
            // slider values therefore sample the texture faster and show it smaller.
            props.Add(new DoubleProperty(PropertyNames.Zoom, 1, 0.1d, 1.25d, true));
            props.Add(new BooleanProperty(PropertyNames.AddColor, false));
            // Hue shift from -180 to 180 degrees, handed to the hue/saturation adjustment only
            // when NeedHueAdjust is true.
            props.Add(new Int32Property(PropertyNames.ColorAdjust, 0, -180, 180, true));
            props.Add(new Int32Property(PropertyNames.SatAdjust, 100, 0, 200, true));
            props.Add(new TabContainerStateProperty(PropertyNames.TabContainer));


            // Each rule sets a control's read-only state from other properties' current values, so
            // the dialog stays consistent while the user changes settings.
            var propRules = new List<PropertyCollectionRule>();

            // Text, font and size are locked while the Object checkbox is set, since that mode
            // takes its shape from the layer instead of drawn text.
            propRules.Add(new ReadOnlyBoundToBooleanRule(PropertyNames.TextVar, PropertyNames.Object, false));
            propRules.Add(new ReadOnlyBoundToBooleanRule(PropertyNames.FontName, PropertyNames.Object, false));
            propRules.Add(new ReadOnlyBoundToBooleanRule(PropertyNames.FontSize, PropertyNames.Object, false));

            // Amount is locked when Variation is Normal, because the Normal case in Render applies
            // no blend for the percentage to scale.
            propRules.Add(new ReadOnlyBoundToValueRule<object, StaticListChoiceProperty>(PropertyNames.VariationPct, PropertyNames.Variation, VariationOptions.Normal, false));

            // With inverse false, rotation is locked whenever Variation is one of these listed
            // options, which are the options that sample no image in Render.
            propRules.Add(new ReadOnlyBoundToNameValuesRule(PropertyNames.RotateVariation, false,
                new TupleStruct<object, object>[]
                {
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Normal),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Subtle),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Dark),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Chrome),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Light),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Bright),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Copper),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Gold),
                }
                ));

            // Zoom is locked for the same non-image options, because Zoom is only used as a
            // sampling scale for imageSurface and clipboardSurface.
            propRules.Add(new ReadOnlyBoundToNameValuesRule(PropertyNames.Zoom, false,
                new TupleStruct<object, object>[]
                {
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Normal),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Subtle),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Dark),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Chrome),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Light),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Bright),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Copper),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Gold),
                }
                ));


            // With inverse true, Add color is enabled only for these nine options, the same set
            // that makes NeedColorAdded true in OnSetRenderInfo and so runs the sepia pass.
            propRules.Add(new ReadOnlyBoundToNameValuesRule(PropertyNames.AddColor, true,
                new TupleStruct<object, object>[]
                {
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Normal),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Subtle),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Dark),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Chrome),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Light),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Bright),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.DiamondPlate1),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Zebra),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Cement),
                }
                ));

            // Hue is enabled when Add color is checked or Variation is any image or clipboard
            // option; this mirrors NeedHueAdjust, which is true for every option above Bright
            // except Copper and Gold.
            propRules.Add(new ReadOnlyBoundToNameValuesRule(PropertyNames.ColorAdjust, true,
                new TupleStruct<object, object>[]
                {
                new TupleStruct<object, object>(PropertyNames.AddColor, true),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.CopperPipe),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Copper1),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Copper2),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Copper3),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Brass),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Brass1),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.GoldShiny),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.GoldGlitter),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.GoldFoil),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rust1),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rust2),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rust3),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.DiamondPlate1),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.DiamondPlate2),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Cement),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Concrete),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Stipple),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Hammered),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Mottled),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Galvanized),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Glass1),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Glass2),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rock1),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rock2),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rock3),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rock4),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rock5),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rock6),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Marble1),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Marble2),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.WoodLight),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.WoodDark),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Leopard),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Tiger),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Zebra),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Snake1),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Snake2),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Snake3),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Snake4),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Turtle),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.TortoiseShell),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Splatter),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.CandyCane),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Peppermint),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Check),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Clipboard),
                }
                ));

            // Saturation is enabled for everything that enables Hue plus the solid Copper and Gold
            // colors, matching NeedSatAdjust in OnSetRenderInfo.
            propRules.Add(new ReadOnlyBoundToNameValuesRule(PropertyNames.SatAdjust, true,
                new TupleStruct<object, object>[]
                {
                new TupleStruct<object, object>(PropertyNames.AddColor, true),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Copper),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.CopperPipe),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Copper1),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Copper2),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Copper3),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Brass),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Brass1),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Gold),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.GoldShiny),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.GoldGlitter),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.GoldFoil),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rust1),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rust2),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rust3),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.DiamondPlate1),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.DiamondPlate2),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Cement),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Concrete),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Stipple),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Hammered),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Mottled),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Galvanized),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Glass1),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Glass2),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rock1),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rock2),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rock3),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rock4),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rock5),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Rock6),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Marble1),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Marble2),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.WoodLight),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.WoodDark),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Leopard),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Tiger),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Zebra),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Snake1),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Snake2),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Snake3),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Snake4),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Turtle),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.TortoiseShell),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Splatter),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.CandyCane),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Peppermint),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Check),
                new TupleStruct<object, object>(PropertyNames.Variation, VariationOptions.Clipboard),
                }
                ));

            // The rules are evaluated by the property system, so the enabled state seen here must
            // be kept in step by hand with the flag logic in OnSetRenderInfo.
            return new PropertyCollection(props, propRules);
        }

        /// <summary>
        /// Arranges the controls in four tabs whose state is kept in the TabContainer property,
        /// then sets labels and control styles for each property.
        /// </summary>
        protected override ControlInfo OnCreateConfigUI(PropertyCollection props)
        {
            //The first step here is to create the root ControlInfo element. We could
            //also call CreateDefaultConfigUI(props) that will create something automatically
            //based on the properties.
            var configUI = new TabContainerControlInfo(props[PropertyNames.TabContainer]);

            //Create tab
            TabPageControlInfo TextOptions = new TabPageControlInfo { Text = "Text" };
            TextOptions.AddChildControl(PropertyControlInfo.CreateFor(props[PropertyNames.TextVar]));
            TextOptions.AddChildControl(PropertyControlInfo.CreateFor(props[PropertyNames.FontName]));
            TextOptions.AddChildControl(PropertyControlInfo.CreateFor(props[PropertyNames.FontSize]));
            TextOptions.AddChildControl(PropertyControlInfo.CreateFor(props[PropertyNames.Object]));
            configUI.AddTab(TextOptions);

            TabPageControlInfo ShadowDirection = new TabPageControlInfo { Text = "Shadow Direction" };
            ShadowDirection.AddChildControl(PropertyControlInfo.CreateFor(props[PropertyNames.LightAngle]));
            ShadowDirection.AddChildControl(PropertyControlInfo.CreateFor(props[PropertyNames.BlurAmt]));
            ShadowDirection.AddChildControl(PropertyControlInfo.CreateFor(props[PropertyNames.Soft]));
            configUI.AddTab(ShadowDirection);

            TabPageControlInfo Texture = new TabPageControlInfo { Text = "Texture" };
            Texture.AddChildControl(PropertyControlInfo.CreateFor(props[PropertyNames.Variation]));
            Texture.AddChildControl(PropertyControlInfo.CreateFor(props[PropertyNames.VariationPct]));
            Texture.AddChildControl(PropertyControlInfo.CreateFor(props[PropertyNames.Zoom]));
            Texture.AddChildControl(PropertyControlInfo.CreateFor(props[PropertyNames.RotateVariation]));
            configUI.AddTab(Texture);
            
            TabPageControlInfo ColorAdjustment = new TabPageControlInfo { Text = "Color Adjustments" };
            ColorAdjustment.AddChildControl(PropertyControlInfo.CreateFor(props[PropertyNames.AddColor]));
            ColorAdjustment.AddChildControl(PropertyControlInfo.CreateFor(props[PropertyNames.ColorAdjust]));
            ColorAdjustment.AddChildControl(PropertyControlInfo.CreateFor(props[PropertyNames.SatAdjust]));
            configUI.AddTab(ColorAdjustment);

            configUI.SetPropertyControlValue(PropertyNames.Object, ControlInfoPropertyNames.DisplayName, "");
            configUI.SetPropertyControlValue(PropertyNames.Object, ControlInfoPropertyNames.Description, "Apply to existing object instead of this text");

            configUI.SetPropertyControlValue(PropertyNames.TextVar, ControlInfoPropertyNames.DisplayName, "");
            // Shows the text as a multiline text box, so line breaks typed by the user reach
            // DrawString unchanged.
            configUI.SetPropertyControlType(PropertyNames.TextVar, PropertyControlType.TextBox);
            configUI.SetPropertyControlValue(PropertyNames.TextVar, ControlInfoPropertyNames.Multiline, true);


            configUI.SetPropertyControlValue(PropertyNames.FontName, ControlInfoPropertyNames.DisplayName, "");
            configUI.SetPropertyControlValue(PropertyNames.FontName, ControlInfoPropertyNames.Description, "Font");
            configUI.SetPropertyControlValue(PropertyNames.FontName, ControlInfoPropertyNames.Multiline, false);
            
            // Labels each font choice with its family name; without this the list would show the
            // FontFamily objects' default text.
            PropertyControlInfo fontProp = configUI.FindControlForPropertyName(PropertyNames.FontName);
            foreach (FontFamily font in FontUtil.UsableFontFamilies)
            {
                fontProp.SetValueDisplayName(font, font.Name);
            }
            configUI.SetPropertyControlValue(PropertyNames.FontSize, ControlInfoPropertyNames.DisplayName, "");

            configUI.SetPropertyControlValue(PropertyNames.LightAngle, ControlInfoPropertyNames.DisplayName, "");
            // Shows the light angle as a dial; the value, from -180 to 180, is passed unchanged as
            // the emboss angle.
            configUI.SetPropertyControlType(PropertyNames.LightAngle, PropertyControlType.AngleChooser);
            configUI.SetPropertyControlValue(PropertyNames.LightAngle, ControlInfoPropertyNames.DecimalPlaces, 3);
            
            configUI.SetPropertyControlValue(PropertyNames.BlurAmt, ControlInfoPropertyNames.DisplayName, "Depth");
            configUI.SetPropertyControlValue(PropertyNames.BlurAmt, ControlInfoPropertyNames.ShowHeaderLine, false);

            configUI.SetPropertyControlValue(PropertyNames.Soft, ControlInfoPropertyNames.DisplayName, string.Empty);
            configUI.SetPropertyControlValue(PropertyNames.Soft, ControlInfoPropertyNames.Description, "Soft edges");

            configUI.SetPropertyControlValue(PropertyNames.Variation, ControlInfoPropertyNames.Description, "Texture");
            configUI.SetPropertyControlValue(PropertyNames.Variation, ControlInfoPropertyNames.Multiline, false);

            PropertyControlInfo variationControl = configUI.FindControlForPropertyName(PropertyNames.Variation);
            variationControl.SetValueDisplayName(VariationOptions.Normal, "None");
            variationControl.SetValueDisplayName(VariationOptions.Subtle, "Subtle");
            variationControl.SetValueDisplayName(VariationOptions.Dark, "Dark");
            variationControl.SetValueDisplayName(VariationOptions.Chrome, "Chrome");
            variationControl.SetValueDisplayName(VariationOptions.Light, "Light");
            variationControl.SetValueDisplayName(VariationOptions.Bright, "Bright");
            variationControl.SetValueDisplayName(VariationOptions.Copper, "Copper Solid");
            variationControl.SetValueDisplayName(VariationOptions.CopperPipe, "Copper Pipe");
            variationControl.SetValueDisplayName(VariationOptions.Copper1, "Copper Rough");
            variationControl.SetValueDisplayName(VariationOptions.Copper2, "Copper Hammered");
            variationControl.SetValueDisplayName(VariationOptions.Copper3, "Copper Sheet");
            variationControl.SetValueDisplayName(VariationOptions.Brass, "Brass");
            variationControl.SetValueDisplayName(VariationOptions.Brass1, "Brass Dark");
            variationControl.SetValueDisplayName(VariationOptions.Gold, "Gold Solid");
            variationControl.SetValueDisplayName(VariationOptions.GoldShiny, "Gold Shiny");
            variationControl.SetValueDisplayName(VariationOptions.GoldGlitter, "Gold Glitter");
            variationControl.SetValueDisplayName(VariationOptions.GoldFoil, "Gold Foil");
            variationControl.SetValueDisplayName(VariationOptions.Rust1, "Rust 1");
            variationControl.SetValueDisplayName(VariationOptions.Rust2, "Rust 2");
            variationControl.SetValueDisplayName(VariationOptions.Rust3, "Rust 3");
            variationControl.SetValueDisplayName(VariationOptions.DiamondPlate1, "Diamond Plate");
            variationControl.SetValueDisplayName(VariationOptions.DiamondPlate2, "Diamond Plate Rusted");
            variationControl.SetValueDisplayName(VariationOptions.Cement, "Cement");
            variationControl.SetValueDisplayName(VariationOptions.Concrete, "Concrete");
            variationControl.SetValueDisplayName(VariationOptions.Stipple, "Stippled");
            variationControl.SetValueDisplayName(VariationOptions.Hammered, "Hammered");
            variationControl.SetValueDisplayName(VariationOptions.Mottled, "Mottled");
            variationControl.SetValueDisplayName(VariationOptions.Galvanized, "Galvanized");
            variationControl.SetValueDisplayName(VariationOptions.Glass1, "Glass 1");
            variationControl.SetValueDisplayName(VariationOptions.Glass2, "Glass 2");
            variationControl.SetValueDisplayName(VariationOptions.Rock1, "Rock 1");
            variationControl.SetValueDisplayName(VariationOptions.Rock2, "Rock 2");
            variationControl.SetValueDisplayName(VariationOptions.Rock3, "Rock 3");
            variationControl.SetValueDisplayName(VariationOptions.Rock4, "Rock 4");
            variationControl.SetValueDisplayName(VariationOptions.Rock5, "Rock 5");
            variationControl.SetValueDisplayName(VariationOptions.Rock6, "Rock 6");
            variationControl.SetValueDisplayName(VariationOptions.Marble1, "Marble 1");
            variationControl.SetValueDisplayName(VariationOptions.Marble2, "Marble 2");
            variationControl.SetValueDisplayName(VariationOptions.WoodLight, "Wood Light");
            variationControl.SetValueDisplayName(VariationOptions.WoodDark, "Wood Dark");
            variationControl.SetValueDisplayName(VariationOptions.Leopard, "Leopard");
            variationControl.SetValueDisplayName(VariationOptions.Tiger, "Tiger");
            variationControl.SetValueDisplayName(VariationOptions.Zebra, "Zebra");
            variationControl.SetValueDisplayName(VariationOptions.Snake1, "Snake 1");
            variationControl.SetValueDisplayName(VariationOptions.Snake2, "Snake 2");
            variationControl.SetValueDisplayName(VariationOptions.Snake3, "Snake 3");
            variationControl.SetValueDisplayName(VariationOptions.Snake4, "Snake 4");
            variationControl.SetValueDisplayName(VariationOptions.Turtle, "Turtle");
            variationControl.SetValueDisplayName(VariationOptions.TortoiseShell, "Tortoise Shell");
            variationControl.SetValueDisplayName(VariationOptions.Splatter, "Splatter");
            variationControl.SetValueDisplayName(VariationOptions.CandyCane, "Candy Cane");
            variationControl.SetValueDisplayName(VariationOptions.Peppermint, "Peppermint");
            variationControl.SetValueDisplayName(VariationOptions.Check, "Check");
            variationControl.SetValueDisplayName(VariationOptions.Clipboard, "Apply Clipboard Image");
            configUI.SetPropertyControlValue(PropertyNames.Variation, ControlInfoPropertyNames.StaticText, " ");

            configUI.SetPropertyControlValue(PropertyNames.VariationPct, ControlInfoPropertyNames.DisplayName, "Amount");
            configUI.SetPropertyControlValue(PropertyNames.VariationPct, ControlInfoPropertyNames.ShowHeaderLine, false);
            configUI.SetPropertyControlValue(PropertyNames.RotateVariation, ControlInfoPropertyNames.DisplayName, string.Empty);
            configUI.SetPropertyControlValue(PropertyNames.RotateVariation, ControlInfoPropertyNames.Description, "Rotate texture 90°");

            configUI.SetPropertyControlValue(PropertyNames.Zoom, ControlInfoPropertyNames.DisplayName, "Zoom");
            // These step sizes are in slider units, not in the reciprocal stored in the Zoom
            // field.
            configUI.SetPropertyControlValue(PropertyNames.Zoom, ControlInfoPropertyNames.SliderLargeChange, 0.25d);
            configUI.SetPropertyControlValue(PropertyNames.Zoom, ControlInfoPropertyNames.SliderSmallChange, 0.05d);
            configUI.SetPropertyControlValue(PropertyNames.Zoom, ControlInfoPropertyNames.UpDownIncrement, 0.01d);
            configUI.SetPropertyControlValue(PropertyNames.Zoom, ControlInfoPropertyNames.DecimalPlaces, 3);
            configUI.SetPropertyControlValue(PropertyNames.Zoom, ControlInfoPropertyNames.ShowHeaderLine, false);

            configUI.SetPropertyControlValue(PropertyNames.AddColor, ControlInfoPropertyNames.DisplayName, string.Empty);
            configUI.SetPropertyControlValue(PropertyNames.AddColor, ControlInfoPropertyNames.Description, "Add color");

            configUI.SetPropertyControlValue(PropertyNames.ColorAdjust, ControlInfoPropertyNames.DisplayName, "\nHue adjustment");
            configUI.SetPropertyControlValue(PropertyNames.ColorAdjust, ControlInfoPropertyNames.ShowHeaderLine, false);
            // A hue-centered style with wrap-around matches the -180 to 180 range, where both ends
            // mean the same shift.
            configUI.SetPropertyControlValue(PropertyNames.ColorAdjust, ControlInfoPropertyNames.SliderControlStyle, SliderControlStyle.HueCentered);
            configUI.SetPropertyControlValue(PropertyNames.ColorAdjust, ControlInfoPropertyNames.RangeWrapsAround, true);

            configUI.SetPropertyControlValue(PropertyNames.SatAdjust, ControlInfoPropertyNames.DisplayName, "Saturation adjustment");
            configUI.SetPropertyControlValue(PropertyNames.SatAdjust, ControlInfoPropertyNames.ShowHeaderLine, false);
            configUI.SetPropertyControlValue(PropertyNames.SatAdjust, ControlInfoPropertyNames.SliderControlStyle, SliderControlStyle.SaturationHue);

            return configUI;
        }

        /// <summary>
        /// Sets the dialog title and attaches plain-text help content before handing the collection
        /// to the base class.
        /// </summary>
        protected override void OnCustomizeConfigUIWindowProperties(PropertyCollection props)
        {
            // Change the effect's window title
            props[ControlInfoPropertyNames.WindowTitle].Value = "Creative Text Pro v6.0";
            // Add a help button which shows our built-in minihelp content
            props[ControlInfoPropertyNames.WindowHelpContentType].Value = WindowHelpContentType.PlainText;
            props[ControlInfoPropertyNames.WindowHelpContent].Value = "Creative Text Pro v6.0\nCopyright ©2022\nby Alex Marlow and Sam Ridley\nAll rights reserved.";
            base.OnCustomizeConfigUIWindowProperties(props);
        }

        /// <summary>
        /// Runs before rendering with each new token: copies every setting into fields, derives the
        /// three post-pass flags, and then builds all shared surfaces in PreRender, so the flags
        /// must be set before that call.
        /// </summary>
        protected override void OnSetRenderInfo(PropertyBasedEffectConfigToken token, RenderArgs dstArgs, RenderArgs srcArgs)
        {
            ObjectInstead = token.GetProperty<BooleanProperty>(PropertyNames.Object).Value;

            TextVar = token.GetProperty<StringProperty>(PropertyNames.TextVar).Value;
            // The choice value is the FontFamily object from FontUtil.UsableFontFamilies, not a
            // name, so it is cast directly.
            fontFamily = (FontFamily)token.GetProperty<StaticListChoiceProperty>(PropertyNames.FontName).Value;
            FontSize = token.GetProperty<Int32Property>(PropertyNames.FontSize).Value;
            LightAngle = token.GetProperty<DoubleProperty>(PropertyNames.LightAngle).Value;
            blurAmt = token.GetProperty<Int32Property>(PropertyNames.BlurAmt).Value;
            soft = token.GetProperty<BooleanProperty>(PropertyNames.Soft).Value;

            // Casting through int gives the enum's number; values up to 53 fit in a byte.
            variation = (byte)(int)token.GetProperty<StaticListChoiceProperty>(PropertyNames.Variation).Value;
            variationPct = token.GetProperty<Int32Property>(PropertyNames.VariationPct).Value;
            rotate = token.GetProperty<BooleanProperty>(PropertyNames.RotateVariation).Value;
            // Example: a slider value of 0.5 gives Zoom 2, so canvas x=100 samples texture x=200,
            // and the 278-pixel texture repeats every 139 canvas pixels.
            Zoom = 1d/token.GetProperty<DoubleProperty>(PropertyNames.Zoom).Value;
            addColor = token.GetProperty<BooleanProperty>(PropertyNames.AddColor).Value;
            colorAdjust = token.GetProperty<Int32Property>(PropertyNames.ColorAdjust).Value;
            satAdjust = token.GetProperty<Int32Property>(PropertyNames.SatAdjust).Value;

            // Sepia is only wanted for Add color with the blend-only options or DiamondPlate1,
            // Zebra or Cement; for example, addColor with Copper leaves this false.
            NeedColorAdded = (addColor &&
                         (variation == (int)VariationOptions.Normal ||
                          variation == (int)VariationOptions.Subtle ||
                          variation == (int)VariationOptions.Dark ||
                          variation == (int)VariationOptions.Chrome ||
                          variation == (int)VariationOptions.Light ||
                          variation == (int)VariationOptions.Bright ||
                          variation == (int)VariationOptions.DiamondPlate1 ||
                          variation == (int)VariationOptions.Zebra ||
                          variation == (int)VariationOptions.Cement));
            // Because any value above Bright is at least 6, this covers every image and clipboard
            // option, 7 to 53, except Gold (13). For example, Rust1 gives true, while Normal
            // without Add color gives false.
            NeedHueAdjust = NeedColorAdded || (variation > (int)VariationOptions.Bright && variation != (int)VariationOptions.Copper && variation != (int)VariationOptions.Gold);
            // Copper or Gold alone give saturation without hue: for Copper the token gets hue 0
            // and saturation satAdjust. NeedSatAdjust is true whenever NeedHueAdjust is.
            NeedSatAdjust = NeedColorAdded || NeedHueAdjust || variation == (int)VariationOptions.Copper || variation == (int)VariationOptions.Gold;

            // Must come after the flags and settings above, because PreRender reads them to choose
            // textures and configure the post passes.
            PreRender(dstArgs.Surface, srcArgs.Surface);
            base.OnSetRenderInfo(token, dstArgs, srcArgs);
        }

        /// <summary>
        /// The host may split the selection into many rectangles; each is processed on its own, so
        /// Render must only touch pixels inside its rect apart from the text drawing clip.
        /// </summary>
        protected override void OnRender(Rectangle[] rois, int startIndex, int length)
        {
            // Nothing to render; returning avoids the loop setup.
            if (length == 0) return;
            for (int i = startIndex; i < startIndex + length; ++i)
            {
                Render(DstArgs.Surface, SrcArgs.Surface, rois[i]);
            }
        }

        /// <summary>
        /// Releases the scratch surfaces and the sub-effects and nulls each field, so a second call
        /// finds nothing left to dispose.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                if (wrk != null)
                {
                    wrk.Dispose();
                    wrk = null;
                }

                if (txt != null)
                {
                    txt.Dispose();
                    txt = null;
                }
                if (imageSurface != null)
                {
                    imageSurface.Dispose();
                    imageSurface = null;
                }
                if (clipboardSurface != null)
                {
                    clipboardSurface.Dispose();
                    clipboardSurface = null;
                }
                if (embossEffect != null)
                {
                    embossEffect.Dispose();
                    embossEffect = null;
                }
                if (unfocusEffect != null)
                {
                    unfocusEffect.Dispose();
                    unfocusEffect = null;
                }
                if (gaussianblurEffect != null)
                {
                    gaussianblurEffect.Dispose();
                    gaussianblurEffect = null;
                }
                if (contrastEffect != null)
                {
                    contrastEffect.Dispose();
                    contrastEffect = null;
                }
                if (saturationEffect != null)
                {
                    saturationEffect.Dispose();
                    saturationEffect = null;
                }
                if (sepiaEffect != null)
                {
                    sepiaEffect.Dispose();
                    sepiaEffect = null;
                }
            }

            base.OnDispose(disposing);
        }
        #region Render Routine
        /// <summary>
        /// Builds everything Render reads, covering the whole image: the relief in txt, the texture
        /// or clipboard surface, and the configured sepia and hue/saturation effects. Checking
        /// IsCancelRequested between heavy steps lets a cancel stop it early, leaving the surfaces
        /// partly built.
        /// </summary>
        private void PreRender(Surface dst, Surface src)
        {
            // wrk and txt are sized from the first source seen and then reused; they are only
            // freed in OnDispose.
            if (wrk == null)
            {
                wrk = new Surface(src.Size);
            }
            if (txt == null)
            {
                txt = new Surface(src.Size);
            }

            // Takes a fresh clipboard image on each call with this variation, disposing the
            // previous one first so only the latest image is held.
            if (variation == (int)VariationOptions.Clipboard)
            {
                clipboardSurface?.Dispose();
                // TryGetSurface can give null, which Render checks for before sampling.
                clipboardSurface = Services.GetService<IClipboardService>().TryGetSurface();
            }
            // Allocated only for values 7–52; Gold (13) also falls in this range and gets the
            // surface, though its switch case loads nothing.
            if (imageSurface == null && variation >= (int)VariationOptions.CopperPipe && variation < (int)VariationOptions.Clipboard)
            {
                imageSurface = new Surface(278, 278);
            }


            // Loads the embedded texture for the chosen option into imageSurface; each Bitmap is
            // disposed right after its pixels are copied.
            switch (variation)
            {
                case (int)VariationOptions.CopperPipe:
                    using (Bitmap copper = new Bitmap(typeof(CreativeTextProEffectPlugin), "Copper.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(copper);
                    }
                    break;
                case (int)VariationOptions.Copper1:
                    using (Bitmap copper_1 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Copper-1.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(copper_1);
                    }
                    break;
                case (int)VariationOptions.Copper2:
                    using (Bitmap copper_2 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Copper-2.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(copper_2);
                    }
                    break;
                case (int)VariationOptions.Copper3:
                    using (Bitmap copper_3 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Copper-3.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(copper_3);
                    }
                    break;

                case (int)VariationOptions.Brass:
                    using (Bitmap brass = new Bitmap(typeof(CreativeTextProEffectPlugin), "Brass.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(brass);
                    }
                    break;
                case (int)VariationOptions.Brass1:
                    using (Bitmap brass1 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Brass-1.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(brass1);
                    }
                    break;

                case (int)VariationOptions.GoldShiny:
                    using (Bitmap gold_1 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Gold1.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(gold_1);
                    }
                    break;
                case (int)VariationOptions.GoldGlitter:
                    using (Bitmap gold_2 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Gold2.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(gold_2);
                    }
                    break;
                case (int)VariationOptions.GoldFoil:
                    using (Bitmap gold_3 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Gold3.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(gold_3);
                    }
                    break;
                case (int)VariationOptions.Rust1:
                    using (Bitmap rust_1 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Rust1.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(rust_1);
                    }
                    break;
                case (int)VariationOptions.Rust2:
                    using (Bitmap rust_2 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Rust2.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(rust_2);
                    }
                    break;
                case (int)VariationOptions.Rust3:
                    using (Bitmap rust_3 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Rust3.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(rust_3);
                    }
                    break;
                case (int)VariationOptions.DiamondPlate1:
                    using (Bitmap diamondplate_1 = new Bitmap(typeof(CreativeTextProEffectPlugin), "DiamondPlate-1.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(diamondplate_1);
                    }
                    break;
                case (int)VariationOptions.DiamondPlate2:
                    using (Bitmap diamondplate_2 = new Bitmap(typeof(CreativeTextProEffectPlugin), "DiamondPlate-2.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(diamondplate_2);
                    }
                    break;
                case (int)VariationOptions.Cement:
                    using (Bitmap cement = new Bitmap(typeof(CreativeTextProEffectPlugin), "Cement.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(cement);
                    }
                    break;
                case (int)VariationOptions.Concrete:
                    using (Bitmap concrete = new Bitmap(typeof(CreativeTextProEffectPlugin), "Concrete.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(concrete);
                    }
                    break;
                case (int)VariationOptions.Stipple:
                    using (Bitmap stipple = new Bitmap(typeof(CreativeTextProEffectPlugin), "Stipple.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(stipple);
                    }
                    break;
                case (int)VariationOptions.Hammered:
                    using (Bitmap hammered = new Bitmap(typeof(CreativeTextProEffectPlugin), "Hammered.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(hammered);
                    }
                    break;
                case (int)VariationOptions.Mottled:
                    using (Bitmap mottled = new Bitmap(typeof(CreativeTextProEffectPlugin), "Mottled.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(mottled);
                    }
                    break;
                case (int)VariationOptions.Galvanized:
                    using (Bitmap galvanized = new Bitmap(typeof(CreativeTextProEffectPlugin), "Galvanized.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(galvanized);
                    }
                    break;
                case (int)VariationOptions.Glass1:
                    using (Bitmap glass_1 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Glass-1.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(glass_1);
                    }
                    break;
                case (int)VariationOptions.Glass2:
                    using (Bitmap glass_2 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Glass-2.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(glass_2);
                    }
                    break;
                case (int)VariationOptions.Rock1:
                    using (Bitmap granite_1 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Granite-1.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(granite_1);
                    }
                    break;
                case (int)VariationOptions.Rock2:
                    using (Bitmap granite_2 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Granite-2.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(granite_2);
                    }
                    break;
                case (int)VariationOptions.Rock3:
                    using (Bitmap granite_3 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Granite-3.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(granite_3);
                    }
                    break;
                case (int)VariationOptions.Rock4:
                    using (Bitmap stone_metal_2 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Stone-metal-2.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(stone_metal_2);
                    }
                    break;
                case (int)VariationOptions.Rock5:
                    using (Bitmap stone_metal_3 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Stone-metal-3.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(stone_metal_3);
                    }
                    break;
                case (int)VariationOptions.Rock6:
                    using (Bitmap stone_metal = new Bitmap(typeof(CreativeTextProEffectPlugin), "Stone-Metal.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(stone_metal);
                    }
                    break;
                case (int)VariationOptions.Marble1:
                    using (Bitmap marble_1 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Marble-1.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(marble_1);
                    }
                    break;
                case (int)VariationOptions.Marble2:
                    using (Bitmap marble_2 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Marble-2.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(marble_2);
                    }
                    break;
                case (int)VariationOptions.WoodLight:
                    using (Bitmap wood_2 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Wood-2.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(wood_2);
                    }
                    break;
                case (int)VariationOptions.WoodDark:
                    using (Bitmap wood_3 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Wood-3.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(wood_3);
                    }
                    break;
                case (int)VariationOptions.Leopard:
                    using (Bitmap leopard_1 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Leopard-1.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(leopard_1);
                    }
                    break;
                case (int)VariationOptions.Tiger:
                    using (Bitmap tiger_1 = new Bitmap(typeof(CreativeTextProEffectPlugin), "tiger-1.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(tiger_1);
                    }
                    break;
                case (int)VariationOptions.Zebra:
                    using (Bitmap zebra_2 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Zebra-2.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(zebra_2);
                    }
                    break;
                case (int)VariationOptions.Snake1:
                    using (Bitmap snake_1 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Snakeskin-1.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(snake_1);
                    }
                    break;
                case (int)VariationOptions.Snake2:
                    using (Bitmap snake_2 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Snakeskin-2.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(snake_2);
                    }
                    break;
                case (int)VariationOptions.Snake3:
                    using (Bitmap snake_3 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Snakeskin-3.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(snake_3);
                    }
                    break;
                case (int)VariationOptions.Snake4:
                    using (Bitmap snake_4 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Snakeskin-possible.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(snake_4);
                    }
                    break;
                case (int)VariationOptions.Turtle:
                    using (Bitmap turtle = new Bitmap(typeof(CreativeTextProEffectPlugin), "Turtle.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(turtle);
                    }
                    break;
                case (int)VariationOptions.TortoiseShell:
                    using (Bitmap tortoiseshell = new Bitmap(typeof(CreativeTextProEffectPlugin), "TortoiseShell.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(tortoiseshell);
                    }
                    break;
                case (int)VariationOptions.Splatter:
                    using (Bitmap splatter = new Bitmap(typeof(CreativeTextProEffectPlugin), "BloodSplatter.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(splatter);
                    }
                    break;
                case (int)VariationOptions.CandyCane:
                    using (Bitmap candyCane = new Bitmap(typeof(CreativeTextProEffectPlugin), "CandyCane.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(candyCane);
                    }
                    break;
                case (int)VariationOptions.Peppermint:
                    using (Bitmap peppermint = new Bitmap(typeof(CreativeTextProEffectPlugin), "Peppermint.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(peppermint);
                    }
                    break;
                case (int)VariationOptions.Check:
                    using (Bitmap check_1 = new Bitmap(typeof(CreativeTextProEffectPlugin), "Check-1.png"))
                    {
                        imageSurface.CopyFromGdipBitmap(check_1);
                    }
                    break;
                // Normal, the blend-only options, Copper, Gold and Clipboard load no texture and
                // keep whatever imageSurface already holds.
                default:
                    break;
            }
            // Stops before the costlier blur and emboss passes if the user has cancelled.
            if (IsCancelRequested) return;

            // White background, so drawn text or the gray copy becomes dark-on-light before
            // blurring and embossing.
            txt.Fill(ColorBgra.White);
            theText = TextVar;
            // Replaces empty or null text with a space so DrawString always gets a string.
            if (string.IsNullOrEmpty(theText)) { theText = " "; }
            // The text is anchored at the selection's top-left corner here and in Render; both
            // places must use the same origin or the alpha mask and the relief will not line up.
            Rectangle selection = this.EnvironmentParameters.SelectionBounds;
            // Text mode draws black text onto the white txt surface; object mode builds a gray,
            // darkened copy of the source instead.
            if (!ObjectInstead)
            {
                using (RenderArgs txtArgs = new RenderArgs(txt))
                using (Graphics g = txtArgs.Graphics)
                {
                    using (Region clipRegion = new Region(txt.Bounds))
                    {
                        using (SolidBrush blackFill = new SolidBrush(ColorBgra.Black))
                        {
                            using (Font font = new Font(fontFamily, FontSize))
                            {

                                // Clipping to the full txt bounds lets text be drawn anywhere in
                                // the image, unlike Render, which clips to its rectangle.
                                g.Clip = clipRegion;
                                g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                                g.DrawString(theText, font, blackFill, selection.Left, selection.Top);
                            }
                        }
                    }
                }
            }
            else
            {
                // Writes a grayscale copy of every source pixel into wrk, leaving src untouched.
                desaturateOp.Apply(wrk, src, new Rectangle[] { wrk.Bounds }, 0, 1);

                // The brightness/contrast sub-effect reads and writes wrk, so its environment
                // source is set to wrk as well.
                contrastEffect.EnvironmentParameters = EnvironmentParameters.CloneWithDifferentSourceSurface(wrk);
                contrastProps = contrastEffect.CreatePropertyCollection();
                PropertyBasedEffectConfigToken contrastToken = new PropertyBasedEffectConfigToken(contrastProps);
                // Both settings at -100 push the gray copy as far as this adjustment allows toward
                // dark and flat, before it is composited.
                contrastToken.SetPropertyValue(BrightnessAndContrastAdjustment.PropertyNames.Brightness, -100);
                contrastToken.SetPropertyValue(BrightnessAndContrastAdjustment.PropertyNames.Contrast, -100);
                contrastEffect.SetRenderInfo(contrastToken, new RenderArgs(wrk), new RenderArgs(wrk));
                if (IsCancelRequested) return;
                contrastEffect.Render(new Rectangle[] { wrk.Bounds }, 0, 1);
                if (IsCancelRequested) return;

                // Composites wrk over the white txt with normal blending, so transparent parts of
                // the layer end up white like the text background.
                normalOp.Apply(txt, txt, wrk);
            }

            // The unfocus blur reads txt and writes wrk; only one of the two blur effects
            // configured here is rendered, chosen by the Soft flag.
            unfocusEffect.EnvironmentParameters = EnvironmentParameters.CloneWithDifferentSourceSurface(txt);
            unfocusProps = unfocusEffect.CreatePropertyCollection();
            PropertyBasedEffectConfigToken unfocusToken = new PropertyBasedEffectConfigToken(unfocusProps);
            unfocusToken.SetPropertyValue(UnfocusEffect.PropertyNames.Radius, blurAmt);
            // Destination comes first in SetRenderInfo, so this blurs txt into wrk and keeps txt
            // intact for now.
            unfocusEffect.SetRenderInfo(unfocusToken, new RenderArgs(wrk), new RenderArgs(txt));

            // Gaussian blur gets the radius too; blurAmt 0 is allowed by the property range.
            gaussianblurEffect.EnvironmentParameters = EnvironmentParameters;
            gaussianblurProps = gaussianblurEffect.CreatePropertyCollection();
            PropertyBasedEffectConfigToken gaussianblurToken = new PropertyBasedEffectConfigToken(gaussianblurProps);
            gaussianblurToken.SetPropertyValue(GaussianBlurEffect.PropertyNames.Radius, blurAmt);
            gaussianblurEffect.SetRenderInfo(gaussianblurToken, new RenderArgs(wrk), new RenderArgs(txt));
            if (IsCancelRequested) return;
            // Soft picks the Gaussian blur; otherwise the unfocus blur is used, both over the
            // whole surface.
            if (soft)
            {
                gaussianblurEffect.Render(new Rectangle[] { wrk.Bounds }, 0, 1);
            }
            else
            {
                unfocusEffect.Render(new Rectangle[] { wrk.Bounds }, 0, 1);
            }

            // Emboss reads the blurred wrk and writes txt, replacing the sharp text or gray copy
            // with the lit relief; after this wrk is free for Render's mask.
            embossEffect.EnvironmentParameters = EnvironmentParameters.CloneWithDifferentSourceSurface(wrk);
            embossProps = embossEffect.CreatePropertyCollection();
            PropertyBasedEffectConfigToken embossToken = new PropertyBasedEffectConfigToken(embossProps);
            embossToken.SetPropertyValue(EmbossEffect.PropertyNames.Angle, LightAngle);
            // LightAngle from -180 to 180 sets the emboss lighting direction.
            embossEffect.SetRenderInfo(embossToken, new RenderArgs(txt), new RenderArgs(wrk));
            if (IsCancelRequested) return;
            embossEffect.Render(new Rectangle[] { txt.Bounds }, 0, 1);

            // Sepia is set up with default settings and dst as both source and target, so in
            // Render it recolors pixels already written to dst.
            sepiaEffect.EnvironmentParameters = EnvironmentParameters.CloneWithDifferentSourceSurface(dst);
            sepiaProps = sepiaEffect.CreatePropertyCollection();
            sepiaEffect.SetRenderInfo(new PropertyBasedEffectConfigToken(sepiaProps), new RenderArgs(dst), new RenderArgs(dst));

            // The hue/saturation adjustment also runs in place on dst; when a flag is false its
            // value falls back to the neutral hue 0 or saturation 100.
            saturationEffect.EnvironmentParameters = EnvironmentParameters.CloneWithDifferentSourceSurface(dst);
            saturationProps = saturationEffect.CreatePropertyCollection();
            PropertyBasedEffectConfigToken saturationToken = new PropertyBasedEffectConfigToken(saturationProps);
            // Example: Copper with hue slider 40 and saturation slider 150 gets hue 0 and
            // saturation 150, because NeedHueAdjust is false for Copper.
            saturationToken.SetPropertyValue(HueAndSaturationAdjustment.PropertyNames.Hue, NeedHueAdjust ? colorAdjust : 0);
            saturationToken.SetPropertyValue(HueAndSaturationAdjustment.PropertyNames.Saturation, NeedSatAdjust ? satAdjust : 100);
            saturationToken.SetPropertyValue(HueAndSaturationAdjustment.PropertyNames.Lightness, 0);
            saturationEffect.SetRenderInfo(saturationToken, new RenderArgs(dst), new RenderArgs(dst));
        }
        /// <summary>
        /// Fills one rectangle of dst. It redraws the text mask into wrk, blends each relief pixel
        /// from txt according to the variation, sets alpha from the mask or the source, and then
        /// runs the in-place sepia and hue/saturation passes over the same rectangle. Unchecked
        /// pointers are used, so rect must lie within all four surfaces, which share the source's
        /// size.
        /// </summary>
        private unsafe void Render(Surface dst, Surface src, Rectangle rect)
        {
            Rectangle selection = this.EnvironmentParameters.SelectionBounds;

            // In text mode, wrk is rebuilt here as a black text mask so its alpha gives the text's
            // anti-aliased coverage for this rectangle.
            if (!ObjectInstead)
            {
                // Clearing to transparent first means pixels outside the glyphs get alpha 0 and
                // come out fully transparent in dst.
                wrk.Fill(rect, ColorBgra.Transparent);
                using (RenderArgs wrkArgs = new RenderArgs(wrk))
                using (Graphics g = wrkArgs.Graphics)
                {
                    // Clipping to rect keeps the drawing inside this call's rectangle, even though
                    // the text may extend further.
                    using (Region clipRegion = new Region(rect))
                    {
                        using (SolidBrush blackFill = new SolidBrush(ColorBgra.Black))
                        {
                            using (Font font = new Font(fontFamily, FontSize))
                            {

                                g.Clip = clipRegion;
                                g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                                // Same font, size and origin as in PreRender, so the mask matches
                                // the embossed relief pixel for pixel.
                                g.DrawString(theText, font, blackFill, selection.Left, selection.Top);
                            }
                        }
                    }
                }
            }
            // Converts Amount to a 0–1 factor; 75 gives 0.75, so a blend layer with alpha 255 gets
            // 191 after truncation.
            double variationMultiplier = variationPct / 100.0d;
            for (int y = rect.Top; y < rect.Bottom; ++y)
            {
                // Checked once per row so a cancel takes effect quickly without a check on every
                // pixel.
                if (IsCancelRequested) return;
                // Row pointers for all four surfaces advance together, so each x reads the same
                // position in src, wrk and txt and writes the same position in dst.
                ColorBgra* srcPtr = src.GetPointPointerUnchecked(rect.Left, y);
                ColorBgra* wrkPtr = wrk.GetPointPointerUnchecked(rect.Left, y);
                ColorBgra* txtPtr = txt.GetPointPointerUnchecked(rect.Left, y);
                ColorBgra* dstPtr = dst.GetPointPointerUnchecked(rect.Left, y);
                for (int x = rect.Left; x < rect.Right; ++x)
                {
                    ColorBgra bsrc = *srcPtr;
                    ColorBgra wrkPix = *wrkPtr;
                    ColorBgra textPixel = *txtPtr;
                    // Normal falls to default and keeps the plain relief; the other cases blend a
                    // layer over it whose alpha is scaled by the Amount factor.
                    switch (variation)
                    {
                        // The blend-only options blend the relief with its own inverse; they
                        // differ only in blend mode, here overlay, then multiply, difference,
                        // lighten and screen.
                        case (int)VariationOptions.Subtle:
                            ColorBgra subtlePixel = invertOp.Apply(textPixel);
                            subtlePixel.A = (byte)(subtlePixel.A * variationMultiplier);
                            textPixel = overlayOp.Apply(textPixel, subtlePixel);
                            break;
                        case (int)VariationOptions.Dark:
                            ColorBgra multiplyPixel = invertOp.Apply(textPixel);
                            multiplyPixel.A = (byte)(multiplyPixel.A * variationMultiplier);
                            textPixel = multiplyOp.Apply(textPixel, multiplyPixel);
                            break;
                        case (int)VariationOptions.Chrome:
                            ColorBgra inversePixel = invertOp.Apply(textPixel);
                            inversePixel.A = (byte)(inversePixel.A * variationMultiplier);
                            textPixel = differenceOp.Apply(textPixel, inversePixel);
                            break;
                        case (int)VariationOptions.Light:
                            ColorBgra lightenPixel = invertOp.Apply(textPixel);
                            lightenPixel.A = (byte)(lightenPixel.A * variationMultiplier);
                            textPixel = lightenOp.Apply(textPixel, lightenPixel);
                            break;
                        case (int)VariationOptions.Bright:
                            ColorBgra screenPixel = invertOp.Apply(textPixel);
                            screenPixel.A = (byte)(screenPixel.A * variationMultiplier);
                            textPixel = screenOp.Apply(textPixel, screenPixel);
                            break;
                        // A fixed copper color whose alpha is 255 times the factor, color-burned
                        // onto the relief; at 75% the alpha is 191.
                        case (int)VariationOptions.Copper:
                            ColorBgra copper = ColorBgra.FromBgra(96, 106, 160, (byte)(255.0 * variationMultiplier));
                            textPixel = colorburnOp.Apply(textPixel, copper);
                            break;
                        // Texture options sampled from imageSurface with bilinear filtering and
                        // wrapping, so the 278×278 image tiles across the whole canvas.
                        case (int)VariationOptions.CopperPipe:
                        case (int)VariationOptions.Copper1:
                        case (int)VariationOptions.Copper2:
                        case (int)VariationOptions.Copper3:
                        case (int)VariationOptions.Brass:
                        case (int)VariationOptions.Brass1:
                        case (int)VariationOptions.GoldShiny:
                        case (int)VariationOptions.GoldGlitter:
                        case (int)VariationOptions.GoldFoil:
                        case (int)VariationOptions.Rust1:
                        case (int)VariationOptions.Rust2:
                        case (int)VariationOptions.DiamondPlate1:
                        case (int)VariationOptions.DiamondPlate2:
                        case (int)VariationOptions.Cement:
                        case (int)VariationOptions.Concrete:
                        case (int)VariationOptions.Stipple:
                        case (int)VariationOptions.Hammered:
                        case (int)VariationOptions.Mottled:
                        case (int)VariationOptions.Galvanized:
                        case (int)VariationOptions.Glass1:
                        case (int)VariationOptions.Glass2:
                        case (int)VariationOptions.Rock1:
                        case (int)VariationOptions.Rock2:
                        case (int)VariationOptions.Rock3:
                        case (int)VariationOptions.Rock4:
                        case (int)VariationOptions.Rock5:
                        case (int)VariationOptions.Rock6:
                        case (int)VariationOptions.Marble1:
                        case (int)VariationOptions.Marble2:
                        case (int)VariationOptions.WoodLight:
                        case (int)VariationOptions.WoodDark:
                        case (int)VariationOptions.Leopard:
                        case (int)VariationOptions.Snake1:
                        case (int)VariationOptions.Snake2:
                        case (int)VariationOptions.Snake3:
                        case (int)VariationOptions.Snake4:
                        case (int)VariationOptions.Turtle:
                        case (int)VariationOptions.TortoiseShell:
                        case (int)VariationOptions.Splatter:
                        case (int)VariationOptions.Check:
                            // Rotate swaps the sample axes, reading texture (y, x) instead of (x,
                            // y); both coordinates are scaled by Zoom.
                            ColorBgra img = rotate
                                ? imageSurface.GetBilinearSampleWrapped(y * (float)Zoom, x * (float)Zoom)
                                : imageSurface.GetBilinearSampleWrapped(x * (float)Zoom, y * (float)Zoom);
                            // The texture's own alpha is scaled by the Amount factor before
                            // overlay, so Amount 0 leaves the relief unchanged.
                            img.A = (byte)(img.A * variationMultiplier);
                            textPixel = overlayOp.Apply(textPixel, img);
                            break;
                        // Solid gold color, color-burned like Copper, with alpha taken from the
                        // Amount factor.
                        case (int)VariationOptions.Gold:
                            ColorBgra gold = ColorBgra.FromBgra(0, 215, 255, (byte)(255.0 * variationMultiplier));
                            textPixel = colorburnOp.Apply(textPixel, gold);
                            break;
                        // These five textures swap the axes and negate the sampled x when rotated,
                        // reading (-y, x); wrapping keeps the negative coordinate inside the
                        // texture.
                        case (int)VariationOptions.Rust3:
                        case (int)VariationOptions.Tiger:
                        case (int)VariationOptions.Zebra:
                        case (int)VariationOptions.CandyCane:
                        case (int)VariationOptions.Peppermint:
                            // Unrotated, these sample the same way as the other textures.
                            ColorBgra img1 = rotate
                                ? imageSurface.GetBilinearSampleWrapped(-y * (float)Zoom, x * (float)Zoom)
                                : imageSurface.GetBilinearSampleWrapped(x * (float)Zoom, y * (float)Zoom);
                            img1.A = (byte)(img1.A * variationMultiplier);
                            textPixel = overlayOp.Apply(textPixel, img1);
                            break;
                        // Samples the clipboard image like a texture; when no image was available
                        // the relief is left as it is.
                        case (int)VariationOptions.Clipboard:
                            if (clipboardSurface != null)
                            {
                                ColorBgra imgC = rotate
                                    ? clipboardSurface.GetBilinearSampleWrapped(y * (float)Zoom, x * (float)Zoom)
                                    : clipboardSurface.GetBilinearSampleWrapped(x * (float)Zoom, y * (float)Zoom);
                                imgC.A = (byte)(imgC.A * variationMultiplier);
                                textPixel = overlayOp.Apply(textPixel, imgC);
                            }
                            break;
                        // Normal, and any value without a case, passes the relief through
                        // unchanged.
                        default:
                            break;
                    }
                    // Output alpha comes from the source in object mode, keeping the layer's
                    // shape, or from the text mask otherwise; the color channels are not
                    // multiplied by it.
                    textPixel.A = ObjectInstead ? bsrc.A : wrkPix.A;
                    *dstPtr = textPixel;

                    // All four pointers step together to stay on the same pixel.
                    ++srcPtr;
                    ++wrkPtr;
                    ++txtPtr;
                    ++dstPtr;
                }
            }

            // Sepia recolors this rectangle of dst in place, after every pixel in it has been
            // written.
            if (NeedColorAdded)
            {
                if (IsCancelRequested) return;
                sepiaEffect.Render(new Rectangle[] { rect }, 0, 1);
            }
            // NeedSatAdjust is true whenever NeedHueAdjust is, so this runs exactly when
            // saturation is needed; it runs after sepia so the hue shift acts on the sepia tone.
            if (NeedSatAdjust || NeedHueAdjust)
            {
                if (IsCancelRequested) return;
                saturationEffect.Render(new Rectangle[] { rect }, 0, 1);
            }
        }
        #endregion
    }
}
