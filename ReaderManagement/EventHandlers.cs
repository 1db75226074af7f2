/*
 * Declares the event-handler delegate types used across reader management, each pairing a sender
 * object with its own event-args type, so a handler method must take exactly that args type.
 */
namespace ReaderManagement
{
	// ---------- events
	public delegate void ByteArrayEventHandler(object sender, ByteArrayEventArgs e);
	public delegate void CFGRegEventHandler(object sender, CFGRegEventArgs e);
	/// <summary>
	/// All LED states and a single LED state use separate handlers and args types, so one method
	/// cannot subscribe to both.
	/// </summary>
	public delegate void GetAllLEDStatesEventHandler(object sender, LEDStatesEventArgs e);
	public delegate void GetLEDStateSingleEventHandler(object sender, LEDStateSingleEventArgs e);
	public delegate void HIDReaderEventHandler(object sender, HIDReaderEventArgs e);
	/// <summary>
	/// Integer and string events below carry a single plain value, unlike the domain-specific
	/// handlers.
	/// </summary>
	public delegate void IntegerEventHandler(object sender, IntegerEventArgs e);
	public delegate void NetworkTagChangedEventHandler(object sender, NetworkTagChangedEventArgs e);
	public delegate void ReadRegisterEventHandler(object sender, ReadRegisterEventArgs e);
	/// <summary>
	/// Both read and write progress go through this handler, with the same args type for each.
	/// </summary>
	public delegate void ReadWriteTagMemRowProgressEventHandler(object sender, ReadWriteTagMemProgressEventArgs e);
	public delegate void ReaderListChangedEventHandler(object sender, ReaderListChangedEventArgs e);
	public delegate void ReflectEventHandler(object sender, ReflectEventArgs e);
	public delegate void ScanCompletedEventHandler(object sender, ScanCompletedEventArgs e);
	/// <summary>
	/// Kept apart from ReaderListChangedEventHandler, with its own args type, so the two
	/// reader-list events need separate handler methods.
	/// </summary>
	public delegate void ScemtecReaderListChangedEventHandler(object sender, ScemtecReaderListChangedEventArgs e);
	public delegate void SensorDataReceivedEventHandler(object sender, SensorDataReceivedEventArgs e);
	public delegate void StringEventHandler(object sender, StringEventArgs e);
	public delegate void TagChangedEventHandler(object sender, TagChangedEventArgs e);
	public delegate void TagMemoryChangedEventHandler(object sender, TagMemoryChangedEventArgs e);
	public delegate void TagStateEventHandler(object sender, TagStateEventArgs e);
	/// <summary>
	/// Its args type, MemoryContentArgs, is the only one here not named with an EventArgs suffix.
	/// </summary>
	public delegate void WriteMemoryContentEventHandler(object sender, MemoryContentArgs e);
}
