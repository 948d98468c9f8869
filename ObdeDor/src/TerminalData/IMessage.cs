using System.Xml;

namespace ObdeDor.TerminalData
{
	/// <summary>
	/// A terminal message: its id and its XML body.
	/// </summary>
	public interface IMessage
	{
		string Id { get; }
		XmlElement Body { get; }
	}
}
