/*
 * Byte widths of encoded fields; only GotoByteNumber is a changeable static rather than a const.
 */
using System.IO.Ports;
using System.Windows.Forms;
using System.Management;

namespace n_VCODE
{
	public static class COM
	{
		public const int ConstByteNumber = 4;
		public const int InterfaceByteNumber = 4;
		public const int VarAddrByteNumber = 2;
		public const int SubValueByteNumber = 1;
		public static uint GotoByteNumber = 3;
	}
}
