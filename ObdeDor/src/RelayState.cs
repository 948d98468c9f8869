using ObdeDor.TerminalData;

namespace ObdeDor
{
	/// <summary>
	/// The message that the relay is handling and the number of messages waiting.
	/// </summary>
	public class RelayState
	{
		#region Properties
		public IMessage CurrentMessage { get; set; }
		public int QueueLenght { get; set; }
		#endregion
	}
}
