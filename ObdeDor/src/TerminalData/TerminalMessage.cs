using System.Xml;

namespace ObdeDor.TerminalData
{
	/// <summary>
	/// A terminal message made from its id and its text; text that is not well-formed XML throws.
	/// </summary>
	public class TerminalMessage : IMessage
	{
		#region Constructors
		public TerminalMessage(string id, string text)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(text);
			Id = id;
			Body = document.DocumentElement;
		}
		#endregion

		#region Properties
		public string Id { get; private set; }
		public XmlElement Body { get; private set; }
		#endregion
	}
}
