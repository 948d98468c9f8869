namespace ObdeDor.TerminalData
{
	/// <summary>
	/// The terminal's data, read from the attributes of the message's root element; a missing
	/// attribute gives null.
	/// </summary>
	public class POSData
	{
		#region Constructors
		public POSData(IMessage message)
		{
			StoreNumber = message.Body.GetAttributeNode("StoreNumber")?.Value;
			SatelliteNumber = message.Body.GetAttributeNode("SatelliteNumber")?.Value;
			TerminalNumber = message.Body.GetAttributeNode("TerminalNumber")?.Value;
			ApplicationVersion = message.Body.GetAttributeNode("ApplicationVersion")?.Value;
		}
		#endregion

		#region Properties
		public string StoreNumber { get; private set; }
		public string SatelliteNumber { get; private set; }
		public string TerminalNumber { get; private set; }
		public string ApplicationVersion { get; private set; }
		#endregion
	}
}
