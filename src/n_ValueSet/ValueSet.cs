/*
 * Parses a '*'-separated string. An optional first part "E=" carries comma-separated name:value
 * entries, and every other non-empty part goes into FileList. For example "E=a:1,b:2*x*y" gives
 * the entries a=1 and b=2 and FileList x, y. GetValue looks up an entry by name.
 */
using System;

namespace n_ValueSet 
{
	static class ValueSet
	{
		public static string[] FileList;

		static string[][] ValueList;

		
		public static void SetValue(string s)
		{
			int i;
			int j;
			int n;
			int k;
			
			// A null input keeps the lists from the previous call.
			if(s == null)
				return;
				
			string[] Parts = s.Split('*');

			i = 0;
			
			ValueList = null;
			FileList = null;
			
			if(Parts[0].StartsWith("E=") == true)
			{
				i++;
				string Settings = Parts[0].Remove(0,2);//去掉前面E=
				Settings = Settings.Trim(',');
				string[] Entries = Settings.Split(',');
				ValueList = new string[Entries.Length][];
				for(j = 0;j < Entries.Length;j++)
				{
					// An empty entry leaves a null slot, which GetValue skips.
					if(Entries[j] == "")
						continue;
						
					ValueList[j] = Entries[j].Split(':');
				}
			}
			
			n = Parts.Length - i;
		
			string[] Files = new string[n];
			k = 0;
			for(j = i;j < Parts.Length;j++)
			{
				if(Parts[j] != "")
				{
					Files[k] = Parts[j];
					k++;
				}
			}
			
			// Files is sized for every part, and FileList is trimmed to the k parts that are not
			// empty.
			FileList = new string[k];
			 
			
			for(j = 0;j < FileList.Length;j++)
				FileList[j] = Files[j];
	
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
