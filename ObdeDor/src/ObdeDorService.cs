using System;
using System.Configuration;
using System.IO;
using System.ServiceProcess;
using ObdeDor.Config;

namespace ObdeDor
{
	/// <summary>
	/// The "ObdeDor" Windows service that runs the relay.
	/// </summary>
	public class ObdeDorService : ServiceBase
	{
		#region Fields
		/// <summary>
		/// The forward address file that the settings window writes.
		/// </summary>
		private static readonly string targetCacheFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "PrisaZa", "ObdeDorForwardAddress.txt");
		private Relay relay;
		#endregion

		#region Constructors
		public ObdeDorService()
		{
			ServiceName = "ObdeDor";
		}
		#endregion

		#region Methods
		protected override void OnStart(string[] args)
		{
			ObdeDorConfiguration settings = (ObdeDorConfiguration)ConfigurationManager.GetSection("ObdeDor");
			relay = new Relay(new DCConnector(settings.DataUri, settings.ServiceUri), settings.QueuePath, settings.ForwardPort, targetCacheFilePath);
			relay.Start();
		}

		protected override void OnStop()
		{
			relay.Stop();
		}
		#endregion
	}
}
