/*
 * Converts between a Font and the text form "name,size[,flags]", where the flag letters B, I, U
 * and S stand for bold, italic, underline and strikeout. GetStringFromFont writes the form that
 * GetFontFromString reads back. Both use the invariant culture for the size, so "12.5" means the
 * same under any locale.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Drawing.Drawing2D;

using n_Common;
using n_SG;

using n_SG_MyControl;

namespace c_MyObjectSet
{
	public static class Common
	{
		public static Font GetFontFromString(string Font)
		{
			string[] s = Font.Split(',');
			string name = s[0].Trim(' ');
			float size = float.Parse(s[1].Trim(' '), CultureInfo.InvariantCulture);
			
			// A string with more than three comma parts gives null instead of a font; for example
			// "Arial, 12.5, BI" parses to Arial 12.5 bold italic.
			if(s.Length > 3)
				return null;
			
			FontStyle style = FontStyle.Regular;
			if(s.Length == 3)
			{
				string flags = s[2].Trim(' ');
				if(flags.IndexOf("B") != -1)
				{
					style = FontStyle.Bold;
				}
				
				if(flags.IndexOf("I") != -1)
				{
					style |= FontStyle.Italic;
				}
				
				if(flags.IndexOf("U") != -1)
				{
					style |= FontStyle.Underline;
				}
				
				if(flags.IndexOf("S") != -1)
				{
					style |= FontStyle.Strikeout;
				}
			}

			return new Font(name,size,style);
		}
		
		public static string GetStringFromFont(Font TextFont)
		{
			string s = null;
			if(TextFont.Bold == true)
			{
				s += "B";
			}
			
			if(TextFont.Italic == true)
			{
				s += "I";
			}
							
			if(TextFont.Underline == true)
			{
				s += "U";
			}
							
			if(TextFont.Strikeout == true)
			{
				s += "S";
			}
			
			// With no style set, s stays null and no trailing comma is added, so Arial 10 regular
			// gives "Arial,10".
			if(s != null)
			{
				s = "," + s;
			}

			return TextFont.Name + "," + TextFont.Size.ToString(CultureInfo.InvariantCulture) + s;
		}		
	}
}
