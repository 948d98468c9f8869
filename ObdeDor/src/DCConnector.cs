/*
 * Talks to a data center through WSDB2 stored-procedure calls, using the two URIs given at
 * construction. One path takes a terminal message and queue length, builds a StatusData XML
 * element with the application version and this machine's default gateway, then sends it to get
 * back the local controller's IP address. The other path, SendMessage, adapts a terminal message
 * and sends its store, satellite and terminal numbers, message id and XML body to the data URI.
 * Both paths log failures and report them to the caller as null or false rather than throwing.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using Common.Logging;
using EZWebserviceWrapper;
using ObdeDor.Config;
using ObdeDor.TerminalData;

namespace ObdeDor
{
	internal class DCConnector
	{
		#region Fields
		private static readonly ILog logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Used only by the controller-address lookup; SendMessage writes to dataUri instead.
		/// </summary>
		private string serviceUri;
		private string dataUri;
		#endregion

		#region Constructors
		public DCConnector(string dataUri, string serviceUri)
		{
			// Blank or whitespace-only URIs are rejected here, so the calls later on can rely on
			// both being set.
			if (string.IsNullOrWhiteSpace(dataUri))
			{
				throw new ArgumentException("dataUri cannot be null or empty");
			}
			if (string.IsNullOrWhiteSpace(serviceUri))
			{
				throw new ArgumentException("serviceUri cannot be null or empty");
			}
			this.dataUri = dataUri;
			this.serviceUri = serviceUri;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Any exception is logged and turned into null, including a failure to build POSData from
		/// state.CurrentMessage and the missing-store-number ArgumentException from the overload
		/// below.
		/// </summary>
		public IPAddress GetControllerAddress(RelayState state)
		{
			try
			{
				return GetControllerAddress(new POSData(state.CurrentMessage), state.QueueLenght);
			}
			catch (Exception ex)
			{
				logger.Error(ex);
				return null;
			}
		}

		/// <summary>
		/// Returns null when the lookup fails or its reply is not an IP address; only an empty
		/// StoreNumber makes it throw.
		/// </summary>
		public IPAddress GetControllerAddress(POSData pos, int queueLenght)
		{
			string strStoreNumber = pos.StoreNumber;
			if (string.IsNullOrEmpty(strStoreNumber))
			{
				throw new ArgumentException("StoreNumber cannot be null or empty");
			}

			// Get the default gateway address to help with initial gateway detection
			IPAddress defaultGateway = GetGatewayAddress();

			// Construct status data for determining local controller IP.
			XElement statusData =
				new XElement("StatusData",
					new XAttribute("ApplicationVersion", pos.ApplicationVersion == null ? string.Empty : pos.ApplicationVersion),
					new XAttribute("DefaultGatewayIP", defaultGateway == null ? string.Empty : defaultGateway.ToString()),
					new XAttribute("QueueLenght", queueLenght));

			logger.InfoFormat("Sending information to DataCenter: {0}", statusData);

			// This helper catches its own exceptions and returns null, so a network or database
			// failure ends up as the null return below.
			string ipString = GetControllerIp(serviceUri, strStoreNumber, pos.SatelliteNumber, pos.TerminalNumber, statusData);

			IPAddress ipAddress;
			if (!string.IsNullOrEmpty(ipString) && IPAddress.TryParse(ipString, out ipAddress))
			{
				logger.InfoFormat("Received address: {0}", ipAddress.ToString());

				return ipAddress;
			}
			else
			{
				logger.Warn("Could not obtain controller address for " + strStoreNumber);
			}
			return null;
		}

		private string GetControllerIp(string uri, string storeNumber, string satelliteNumber, string terminalNumber, XElement statusData)
		{
			try
			{
				WSDB2 wsEZHost = new WSDB2(uri,
					"EXEC [Data].[ObdeDor_StatusDataExchange] @StoreNumber, @SatelliteNumber, @TerminalNumber, @InstanceID, @StatusData, @LocalIP OUTPUT",
					60, // Commad Timeout
					60);

				wsEZHost.Parameters.Add(new WSDBParameter("@StoreNumber", storeNumber, System.Data.SqlDbType.VarChar, System.Data.ParameterDirection.Input, 50));
				wsEZHost.Parameters.Add(new WSDBParameter("@SatelliteNumber", satelliteNumber, System.Data.SqlDbType.VarChar, System.Data.ParameterDirection.Input, 50));
				wsEZHost.Parameters.Add(new WSDBParameter("@TerminalNumber", terminalNumber, System.Data.SqlDbType.VarChar, System.Data.ParameterDirection.Input, 50));
				wsEZHost.Parameters.Add(new WSDBParameter("@InstanceID", ObdeDorConfiguration.Instance.InstanceID, System.Data.SqlDbType.VarChar, System.Data.ParameterDirection.Input, 50));
				wsEZHost.Parameters.Add(new WSDBParameter("@StatusData", statusData, System.Data.SqlDbType.Xml, System.Data.ParameterDirection.Input));
				wsEZHost.Parameters.Add(new WSDBParameter("@LocalIP", null, System.Data.SqlDbType.VarChar, System.Data.ParameterDirection.Output, 250));

				// A new WSDB2 object is made on each call, so these handlers are attached once per
				// request and do not pile up.
				wsEZHost.OnError += new LogError(RequestErr);
				wsEZHost.OnWarning += new LogWarning(RequestReport);
				wsEZHost.OnInfo += new LogInfo(RequestReport);

				wsEZHost.Execute();

				// If the output value is not a string, the cast throws. The catch below then logs
				// it at info level and returns null.
				return (string)wsEZHost.Parameters["@LocalIP"].Value;
			}
			catch (Exception ex)
			{
				logger.InfoFormat("Could not send network information and receive ip address for {0} from {1}. Details: {2}",
					storeNumber, uri, ex.Message);
			}
			return null;
		}

		/// <summary>
		/// This overload passes only the store number and a terminal-data XML element to a
		/// different procedure. The output parameter is read the same way.
		/// </summary>
		private string GetControllerIp(string uri, string storeNumber, XElement posData)
		{
			try
			{
				WSDB2 wsEZHost = new WSDB2(uri,
					"EXEC [Data].[GetLocalControllerIP] @StoreNumber, @LocalIP OUTPUT, @TerminalData",
					60, // Commad Timeout
					60);

				wsEZHost.Parameters.Add(new WSDBParameter("@StoreNumber", storeNumber, System.Data.SqlDbType.VarChar, System.Data.ParameterDirection.Input, 250));
				wsEZHost.Parameters.Add(new WSDBParameter("@LocalIP", null, System.Data.SqlDbType.VarChar, System.Data.ParameterDirection.Output, 250));
				wsEZHost.Parameters.Add(new WSDBParameter("@TerminalData", posData, System.Data.SqlDbType.Xml, System.Data.ParameterDirection.Input));

				wsEZHost.OnError += new LogError(RequestErr);
				wsEZHost.OnWarning += new LogWarning(RequestReport);
				wsEZHost.OnInfo += new LogInfo(RequestReport);

				wsEZHost.Execute();

				return (string)wsEZHost.Parameters["@LocalIP"].Value;
			}
			catch (Exception ex)
			{
				logger.InfoFormat("Could not send network information and receive ip address for {0} from {1}. Details: {2}",
					storeNumber, uri, ex.Message);
			}
			return null;
		}

		private void RequestReport(string message)
		{
			logger.Debug(message);
		}

		/// <summary>
		/// The message and the exception are logged as separate entries, and each is skipped when
		/// it is empty or null.
		/// </summary>
		private void RequestErr(string message, Exception exception)
		{
			if (!string.IsNullOrEmpty(message))
				logger.Error(message);
			if (exception != null)
				logger.Error(exception);
		}

		private IPAddress GetGatewayAddress()
		{
			logger.Debug("Getting default gateway address");

			try
			{
				// Takes the first gateway of the first interface whose status is Up, in the order
				// GetAllNetworkInterfaces returns them. Interfaces that are down are ignored even
				// if they have a gateway.
				GatewayIPAddressInformation gatewayAddress = 
					(from ni in NetworkInterface.GetAllNetworkInterfaces()
					where ni.OperationalStatus == OperationalStatus.Up
					from ga in ni.GetIPProperties().GatewayAddresses
					select ga).FirstOrDefault();

				if (gatewayAddress == null)
				{
					logger.Info("No gateway address in available interfaces");
					return null;
				}
				else
				{
					return gatewayAddress.Address;
				}
			}
			catch (Exception e)
			{
				// A failure here only drops the gateway from the status data and never stops the
				// address lookup.
				logger.Error(string.Format("Unable to get default gateway IP. {0}", e.Message));
				return null;
			}
		}

		#endregion

		#region EZHost Integration
		/// <summary>
		/// Returns true as soon as Execute returns without throwing, and false after logging any
		/// exception, including one from building TerminalDataAdapter.
		/// </summary>
		public bool SendMessage(IMessage message)
		{
			try
			{
				TerminalDataAdapter terminalData = new TerminalDataAdapter(message);

				WSDB2 wsEZHost = new WSDB2(dataUri,
					"EXEC [Buffer].[AddLorreVanMessage] @StoreNumber, @SatelliteNumber, @TerminalNumber, @MessageID, @InstanceID, @Data",
					60, // Commad Timeout
					60);

				// These parameters are NVarChar, while the status exchange uses VarChar; each one
				// is limited to 50 characters.
				wsEZHost.Parameters.Add(new WSDBParameter("@StoreNumber", terminalData.Terminal.StoreNumber, System.Data.SqlDbType.NVarChar, System.Data.ParameterDirection.Input, 50));
				wsEZHost.Parameters.Add(new WSDBParameter("@SatelliteNumber", terminalData.Terminal.SatelliteNumber, System.Data.SqlDbType.NVarChar, System.Data.ParameterDirection.Input, 50));
				wsEZHost.Parameters.Add(new WSDBParameter("@TerminalNumber", terminalData.Terminal.TerminalNumber, System.Data.SqlDbType.NVarChar, System.Data.ParameterDirection.Input, 50));
				wsEZHost.Parameters.Add(new WSDBParameter("@MessageID", terminalData.MessageId, System.Data.SqlDbType.NVarChar, System.Data.ParameterDirection.Input, 50));
				wsEZHost.Parameters.Add(new WSDBParameter("@InstanceID", ObdeDorConfiguration.Instance.InstanceID, System.Data.SqlDbType.NVarChar, System.Data.ParameterDirection.Input, 50));
				// The message body is passed as its OuterXml string, typed as Xml.
				wsEZHost.Parameters.Add(new WSDBParameter("@Data", terminalData.Data.OuterXml, System.Data.SqlDbType.Xml, System.Data.ParameterDirection.Input));

				wsEZHost.OnError += new LogError(RequestErr);
				wsEZHost.OnWarning += new LogWarning(RequestReport);
				wsEZHost.OnInfo += new LogInfo(RequestReport);
				wsEZHost.Execute();
				return true;
			}
			catch (Exception ex)
			{
				logger.InfoFormat("Could not send message to {0}. Details: {1}",
					dataUri, ex.Message);
				return false;
			}
		}
		#endregion
	}
}
