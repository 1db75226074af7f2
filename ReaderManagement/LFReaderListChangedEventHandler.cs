/*
 * Delegate signature for handlers that receive LF reader list change arguments.
 */
namespace ReaderManagement
{
	public delegate void LFReaderListChangedEventHandler(object sender, LFReaderListChangedEventArgs e);
}
