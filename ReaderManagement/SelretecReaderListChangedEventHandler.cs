using System.Net.Sockets;
using System.ServiceModel;
using System.Runtime.InteropServices.ComTypes;
using System.Diagnostics.Eventing;

namespace ReaderManagement
{
	// ---------- events
	public delegate void SelretecReaderListChangedEventHandler(object sender, SelretecReaderListChangedEventArgs e);
}
