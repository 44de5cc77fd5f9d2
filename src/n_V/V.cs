/*
 * Starts the app. Main turns on visual styles and the default text rendering, then RunCore makes
 * the shared dialogs, rebuilds one file path from the arguments and runs the main VMForm with it,
 * showing any exception that escapes in a message box.
 */
using System;
using System.Windows.Forms;
using n_VMForm;
using n_SG;
using n_SG_MyControlPanel;
using n_SerialSetForm;
using n_NumberInputForm;

namespace n_V
{
	public sealed class V
	{
		public V()
		{
		}
		public static VMForm VMBox;
		
		public static SerialSetForm SerialSetBox;
		
		public static NumberInputForm NumberInputBox;
		
		[STAThread]
		public static void Main(string[] args)
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				
				RunCore(args);
			}
		
		public static void RunCore(string[] args)
		{
				SerialSetBox=new SerialSetForm();
				NumberInputBox=new NumberInputForm();
				
				// The arguments are joined with single spaces, so a path split at its spaces comes
				// back whole. With no arguments the path stays null and no program is loaded.
				string path=null;
				if(args!=null)
				if(args.Length>0)
				{
				     string joined="";
				     for(int i=0;i<args.Length;i++)
				     {
				      joined+=" "+args[i];
				     }
				     path=joined.Trim(' ');
				}
					try
					{
						 Application.Run(VMBox=new VMForm(path));
					}
					catch(Exception e)
					{
					 MessageBox.Show(e.ToString());
					}
		}
	}
}
