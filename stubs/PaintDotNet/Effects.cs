// Part of the stand-in for Paint.NET's API (the host that loads the effect), which can't be had
// here: the effect's lifecycle, its token and the environment the host hands it.
using System;
using System.Drawing;
using System.Linq;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;

namespace PaintDotNet.Effects
{
    /// <summary>
    /// This stub defines only Configurable, while Paint.NET's flags enumeration has more members.
    /// </summary>
    [Flags]
    public enum EffectFlags
    {
        None = 0,
        Configurable = 1,
    }

    public class EffectOptions
    {
        public EffectFlags Flags { get; set; }
    }

    public abstract class EffectConfigToken
    {
    }

    public class PropertyBasedEffectConfigToken : EffectConfigToken
    {
        public PropertyBasedEffectConfigToken(PropertyCollection properties)
        {
            Properties = properties;
        }

        public PropertyCollection Properties { get; }

        public T GetProperty<T>(object name) where T : Property => (T)Properties[name];

        public void SetPropertyValue(object name, object value) => Properties[name].Value = value;
    }

    public class EffectEnvironmentParameters
    {
        /// <param name="selectionBounds">The selection's bounding rectangle; the whole image when nothing is selected.</param>
        public EffectEnvironmentParameters(Rectangle selectionBounds, Surface sourceSurface)
        {
            SelectionBounds = selectionBounds;
            SourceSurface = sourceSurface;
        }

        public Rectangle SelectionBounds { get; }
        public Surface SourceSurface { get; }

        public EffectEnvironmentParameters CloneWithDifferentSourceSurface(Surface sourceSurface) =>
            new EffectEnvironmentParameters(SelectionBounds, sourceSurface);
    }

    public abstract class Effect : IDisposable
    {
        protected Effect(string name, Image image, string subMenuName, EffectOptions options)
        {
            Name = name;
            Image = image;
            SubMenuName = subMenuName;
            Options = options;
        }

        public string Name { get; }
        public Image Image { get; }
        public string SubMenuName { get; }
        public EffectOptions Options { get; }

        /// <summary>Set by the host before SetRenderInfo.</summary>
        public EffectEnvironmentParameters EnvironmentParameters { get; set; }
        public IServiceProvider Services { get; set; }

        /// <summary>The host stand-in never cancels.</summary>
        public bool IsCancelRequested => false;

        public abstract void SetRenderInfo(EffectConfigToken token, RenderArgs dstArgs, RenderArgs srcArgs);
        public abstract void Render(Rectangle[] rois, int startIndex, int length);

        public void Dispose()
        {
            OnDispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void OnDispose(bool disposing)
        {
        }
    }

    public abstract class Effect<TToken> : Effect where TToken : EffectConfigToken
    {
        protected Effect(string name, Image image, string subMenuName, EffectOptions options)
            : base(name, image, subMenuName, options) { }

        protected TToken Token { get; private set; }
        protected RenderArgs DstArgs { get; private set; }
        protected RenderArgs SrcArgs { get; private set; }

        public override void SetRenderInfo(EffectConfigToken token, RenderArgs dstArgs, RenderArgs srcArgs) =>
            OnSetRenderInfo((TToken)token, dstArgs, srcArgs);

        protected virtual void OnSetRenderInfo(TToken token, RenderArgs dstArgs, RenderArgs srcArgs)
        {
            Token = token;
            DstArgs = dstArgs;
            SrcArgs = srcArgs;
        }

        public override void Render(Rectangle[] rois, int startIndex, int length) => OnRender(rois, startIndex, length);

        protected abstract void OnRender(Rectangle[] rois, int startIndex, int length);
    }

    public abstract class PropertyBasedEffect : Effect<PropertyBasedEffectConfigToken>
    {
        protected PropertyBasedEffect(string name, Image image, string subMenuName, EffectOptions options)
            : base(name, image, subMenuName, options) { }

        public PropertyCollection CreatePropertyCollection() => OnCreatePropertyCollection();

        protected abstract PropertyCollection OnCreatePropertyCollection();

        public ControlInfo CreateConfigUI(PropertyCollection props) => OnCreateConfigUI(props);

        /// <summary>By default, one page with a control for each property.</summary>
        protected virtual ControlInfo OnCreateConfigUI(PropertyCollection props)
        {
            var page = new TabPageControlInfo { Text = Name };
            foreach (Property property in props) page.AddChildControl(PropertyControlInfo.CreateFor(property));
            return page;
        }

        /// <summary>The dialog window's own properties, after the effect has customised them.</summary>
        public PropertyCollection CreateWindowProperties()
        {
            var windowProps = new PropertyCollection(new Property[]
            {
                new StringProperty(ControlInfoPropertyNames.WindowTitle, Name, 255),
                StaticListChoiceProperty.CreateForEnum(ControlInfoPropertyNames.WindowHelpContentType, WindowHelpContentType.None, false),
                new StringProperty(ControlInfoPropertyNames.WindowHelpContent, "", 65535),
            }, Enumerable.Empty<PropertyCollectionRule>());
            OnCustomizeConfigUIWindowProperties(windowProps);
            return windowProps;
        }

        protected virtual void OnCustomizeConfigUIWindowProperties(PropertyCollection props)
        {
        }

        /// <summary>The dialog built from the effect's properties, configuration UI and window properties.</summary>
        public PropertyBasedEffectConfigDialog CreateConfigDialog() => new PropertyBasedEffectConfigDialog(this);
    }
}
