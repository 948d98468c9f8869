using System.Xml;

namespace ObdeDor.TerminalData
{
	/// <summary>
	/// A message as the data center's buffer takes it: the terminal, the message id and the body.
	/// </summary>
	public class TerminalDataAdapter
	{
		#region Constructors
		public TerminalDataAdapter(IMessage message)
		{
			Terminal = new POSData(message);
			MessageId = message.Id;
			Data = message.Body;
		}
		#endregion

		#region Properties
		public POSData Terminal { get; private set; }
		public string MessageId { get; private set; }
		public XmlElement Data { get; private set; }
		#endregion
	}
}
