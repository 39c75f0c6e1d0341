/*
 * Supplies the plugin's About details to Paint.NET, reading assembly metadata attributes on each
 * property access and returning a fixed website address.
 */
using System;
using System.Reflection;
using PaintDotNet;
using PaintDotNet.IndirectUI;

// These are "Help > About" properties for the plugin.
namespace CreativeTextProEffect
{
	public class PluginSupportInfo : IPluginSupportInfo {
		/// <summary>
		/// GetType() resolves the runtime type's assembly, so a subclass elsewhere reports its own
		/// assembly's values.
		/// </summary>
		public string Author => ((AssemblyCopyrightAttribute)GetType().Assembly.
			GetCustomAttribute(typeof(AssemblyCopyrightAttribute))).Copyright;

		public string Copyright => ((AssemblyDescriptionAttribute)GetType().Assembly.
			GetCustomAttribute(typeof(AssemblyDescriptionAttribute))).Description;

		public string DisplayName => ((AssemblyProductAttribute)GetType().Assembly.
			GetCustomAttribute(typeof(AssemblyProductAttribute))).Product;

		public Version Version => GetType().Assembly.GetName().Version;

		public Uri WebsiteUri => new("https://plugin-author.example/pdn/");
	}
}
