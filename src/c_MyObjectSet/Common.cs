using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using n_Common;
using n_SG;

using n_SG_MyControl;
using n_SG_MyConfirm;
using n_SG_MyIME;
using n_SG_MyIL;
using n_SG_MyMenu;
using n_SG_MyInfo;
using n_SG_MyProgressBar;
using n_SG_MyService;
using n_SG_MyText;
using n_SG_MyV;
using n_SG_MyKeyBoard;
using n_SG_MyInput;
using n_SG_MyButton;
using n_SG_MyShortCut;
using n_SG_MyRecord;
using n_SG_MyApp;
using n_SG_MySoftKey;
using n_SG_MyWindow;
using n_SG_MyBox;
using n_SG_MyNumber;
using n_SG_MyScrollBar;
using n_SG_MyToggle;
using n_SG_MyPNG;
using n_SG_MyMessage;
using n_SG_MyImage;
using n_SG_MySetDL;
using n_SG_MySetDHW;
using n_SG_MySetDW;
using n_SG_MyFreeBox;
using n_SG_MySelect;
using n_SG_MyTMG;
using n_SG_MyFilter;
using n_SG_MyHRACBox;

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
			float ts = float.Parse(s[1].Trim(' '));
			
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

			return TextFont.Name + "," + TextFont.Size + s;
		}		
	}
}
