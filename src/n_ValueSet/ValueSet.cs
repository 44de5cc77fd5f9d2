using System;

namespace n_ValueSet 
{
	static class ValueSet
	{
		public static string[] FileList;

		static string[][] ValueList;

		
		/// <summary>
		/// Input is a "*"-separated list; an optional first part "E=name:value,..." holds settings
		/// and the remaining non-empty parts become FileList.
		/// </summary>
		public static void SetValue(string s)
		{
			int i;
			int j;
			int n;
			int k;
			
			if(s == null)
				return;
				
			string[] s1 = s.Split('*');

			i = 0;
			
			// Both lists are cleared first, so a string without "E=" leaves ValueList null.
			ValueList = null;
			FileList = null;
			
			if(s1[0].StartsWith("E=") == true)
			{
				i++;
				string s2 = s1[0].Remove(0,2);//去掉前面E=
				s2 = s2.Trim(',');
				string[] s2s = s2.Split(',');
				ValueList = new string[s2s.Length][];
				for(j = 0;j < s2s.Length;j++)
				{
					// Empty entries leave a null slot, which GetValue skips.
					if(s2s[j] == "")
						continue;
						
					string[] s3 = s2s[j].Split(':');
					ValueList[j] = s3;
				}
			}
			
			n = s1.Length - i;
		
			string[] ts = new string[n];
			k = 0;
			for(j = i;j < s1.Length;j++)
			{
				if(s1[j] != "")
				{
					ts[k] = s1[j];
					k++;
				}
			}
			
			FileList = new string[k];
			 
			
			for(j = 0;j < FileList.Length;j++)
				FileList[j] = ts[j];
	
		}

		public static string GetValue(string Name)
		{
			int i;
			
			if(ValueList == null || ValueList.Length == 0)
				return null;
				
			for(i = 0;i < ValueList.Length;i++)
			{
				// An entry without ":" has no value and is passed over.
				if(ValueList[i] != null && ValueList[i].Length > 1 && ValueList[i][0] == Name)
					return ValueList[i][1];
			}
			return null;
		}
	}
}
