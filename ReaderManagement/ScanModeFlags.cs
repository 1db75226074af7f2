using System;

namespace ReaderManagement
{
	/// <summary>
	/// Each member is a distinct single bit, so flags combine by bitwise OR.
	/// </summary>
	public enum ScanModeFlags
	{
		Disable          = 0x0000,
		Enable           = 0x0001,
		Unknown          = 0x0002,
		AC               = 0x0004,
		Ant              = 0x0008,
		Rssi             = 0x0010,
		Data             = 0x0020,
		Short            = 0x0040,
		Multi            = 0x0080,
		Type             = 0x0100,
		Temperature      = 0x0200,
        Beep             = 0x0400
	}
}
