using System;
using System.IO;

namespace n_CommonData
{
	/// <summary>
	/// Resolves the file names that a program gives against the folder it was started from, or
	/// the folder that the protocol sets.
	/// </summary>
	public static class CommonData
	{
		static string BasePath = "";

		public static void SetBasePath(string path)
		{
			BasePath = path;
		}

		public static string GetFullPath(string name)
		{
			if(name == null)
				return null;
			string path = BasePath + name;
			return File.Exists(path) ? path : null;
		}
	}
}
