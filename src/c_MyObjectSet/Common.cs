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
		/// <summary>
		/// Parses "name, size[, flags]", with flags made of B, I, U and S; for example "Arial, 12,
		/// BI" gives bold italic 12-point Arial.
		/// </summary>
		public static Font GetFontFromString(string Font)
		{
			string[] s = Font.Split(',');
			string tfn = s[0].Trim(' ');
			// The size is parsed before the length check, so a string without a comma throws
			// instead of returning null.
			float ts = float.Parse(s[1].Trim(' '), CultureInfo.InvariantCulture);
			
			if(s.Length > 3)
				return null;
			
			FontStyle tfs = FontStyle.Regular;
			if(s.Length == 3)
			{
				string ts1 = s[2].Trim(' ');
				// Flag letters are case-sensitive and may appear in any order.
				if(ts1.IndexOf("B") != -1)
				{
					tfs = FontStyle.Bold;
				}
				
				if(ts1.IndexOf("I") != -1)
				{
					tfs |= FontStyle.Italic;
				}
				
				if(ts1.IndexOf("U") != -1)
				{
					tfs |= FontStyle.Underline;
				}
				
				if(ts1.IndexOf("S") != -1)
				{
					tfs |= FontStyle.Strikeout;
				}
			}

			Font tf = new Font(tfn,ts,tfs);
			return tf;
		}
		
		/// <summary>
		/// Inverse of GetFontFromString; the flag part and its comma are left out when the font is
		/// regular.
		/// </summary>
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
			
			if(s != null)
			{
				s = "," + s;
			}

			return TextFont.Name + "," + TextFont.Size.ToString(CultureInfo.InvariantCulture) + s;
		}		
	}
}
