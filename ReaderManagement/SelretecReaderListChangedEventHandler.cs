/*
 * Delegate signature for handlers that receive Selretec reader list change arguments.
 */
namespace ReaderManagement
{
	public delegate void SelretecReaderListChangedEventHandler(object sender, SelretecReaderListChangedEventArgs e);
}
