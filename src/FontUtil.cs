/*
 * Filters the installed font families down to those offering a regular style, and maps a family
 * name to its index in that list.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using PaintDotNet;

namespace CreativeTextProEffect
{
	internal static class FontUtil
	{
        // Compute this list once on first access
        internal static readonly FontFamily[] UsableFontFamilies;

		static FontUtil()
		{
			using var installedFonts = new InstalledFontCollection();
			UsableFontFamilies = installedFonts.Families
				.Where(font => font.IsStyleAvailable(FontStyle.Regular))
				.ToArray();
		}

		internal static int FindFontIndex(string familyName)
		{
			// Names match case-insensitively; an unmatched or null name yields index 0, the first
			// usable family.
			int index = Array.FindIndex(UsableFontFamilies,
				font => font.Name.Equals(familyName, StringComparison.OrdinalIgnoreCase));
			if (index < 0)
			{
				index = 0;
			}
			return index;
		}
	}
}
