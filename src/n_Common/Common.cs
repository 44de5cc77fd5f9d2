/*
 * Parses a font description of the form "name, size[, styles]" into a small Font record that holds
 * a name, a point size and four style flags.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using System.Drawing.Drawing2D;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
namespace n_Common
{
	public static class Common
    {
		public class Font
		{
			public string Name;
			public float Size;
			public bool Bold;
			public bool Italic;
			public bool Underline;
			public bool Strikeout;
			public Font(string n, float s)
			{
				Name = n;
				Size = s;
				Bold = false;
				Italic = false;
				Underline = false;
				Strikeout = false;
			}
		}
		public static void Init()
		{
		}
		/// <summary>
		/// Example: "Arial, 10.5, BI" splits into three parts, giving Name "Arial", Size 10.5 and
		/// Bold and Italic set; the invariant culture makes the dot the decimal mark.
		/// </summary>
		public static Common.Font GetFontFromString(string Font)
		{
			string[] Parts = Font.Split(',');
			string Name = Parts[0].Trim(' ');
			float Size = float.Parse(Parts[1].Trim(' '), CultureInfo.InvariantCulture);
			// More than three comma-separated parts give null rather than a font.
			if(Parts.Length > 3)
				return null;
			Common.Font Result = new Common.Font(Name, Size);
			if(Parts.Length == 3)
			{
				string Style = Parts[2].Trim(' ');
				// Style letters are matched anywhere in the third part and case-sensitively, so
				// "bi" sets no flag.
				if(Style.IndexOf("B") != -1)
					Result.Bold = true;
				if(Style.IndexOf("I") != -1)
					Result.Italic = true;
				if(Style.IndexOf("U") != -1)
					Result.Underline = true;
				if(Style.IndexOf("S") != -1)
					Result.Strikeout = true;
			}
			return Result;
		}
	}
}
