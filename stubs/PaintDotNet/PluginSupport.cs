// Part of the stand-in for Paint.NET's API (the host that loads the effect), which can't be had
// here: the plug-in's About information and the services the host hands to an effect.
using System;

namespace PaintDotNet
{
    public interface IPluginSupportInfo
    {
        string Author { get; }
        string Copyright { get; }
        string DisplayName { get; }
        Version Version { get; }
        Uri WebsiteUri { get; }
    }

    /// <summary>Names the IPluginSupportInfo type that the host creates for an effect's About line.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class PluginSupportInfoAttribute : Attribute
    {
        public Type Type { get; }
        public string DisplayName { get; set; }

        public PluginSupportInfoAttribute(Type type)
        {
            Type = type;
        }
    }
}

namespace PaintDotNet.AppModel
{
    public static class ServiceProviderExtensions
    {
        public static T GetService<T>(this IServiceProvider provider) => (T)provider.GetService(typeof(T));
    }
}

namespace PaintDotNet.Clipboard
{
    public interface IClipboardService
    {
        /// <summary>The clipboard's image as a new surface, or null when it holds none.</summary>
        Surface TryGetSurface();
    }
}
