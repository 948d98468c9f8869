using System.Xml;

namespace ObdeDor.Config
{
	/// <summary>
	/// The service's settings, read from the attributes of its app config section.
	/// </summary>
	public class ObdeDorConfiguration
	{
		#region Fields
		public static readonly ObdeDorConfiguration Instance = new ObdeDorConfiguration();
		#endregion

		#region Properties
		public string InstanceID { get; set; }
		public string DataUri { get; set; }
		public string ServiceUri { get; set; }
		public string QueuePath { get; set; }
		public int ForwardPort { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// An attribute left out keeps its current value.
		/// </summary>
		public void Load(XmlNode section)
		{
			InstanceID = Read(section, "InstanceID", InstanceID);
			DataUri = Read(section, "DataUri", DataUri);
			ServiceUri = Read(section, "ServiceUri", ServiceUri);
			QueuePath = Read(section, "QueuePath", QueuePath);
			ForwardPort = int.Parse(Read(section, "ForwardPort", ForwardPort.ToString()));
		}

		private static string Read(XmlNode section, string name, string current)
		{
			XmlAttribute attribute = section.Attributes[name];
			return attribute == null ? current : attribute.Value;
		}
		#endregion
	}
}
