using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Common.Logging;
using ObdeDor.TerminalData;

namespace ObdeDor
{
	/// <summary>
	/// Takes the terminal's messages from the queue folder, forwards each to the store controller
	/// and stores it in the data center when it can't be forwarded.
	/// </summary>
	internal class Relay
	{
		#region Fields
		private static readonly ILog logger = LogManager.GetLogger<Relay>();
		private readonly DCConnector connector;
		private readonly string queuePath;
		private readonly int forwardPort;
		private readonly IPAddress configAddress;
		private readonly bool useOnlyConfigAddress;
		private Timer timer;
		#endregion

		#region Constructors
		/// <summary>
		/// Reads the forward address file as the settings window writes it; a missing file, or an
		/// address or flag that does not parse, gives no address and false.
		/// </summary>
		public Relay(DCConnector connector, string queuePath, int forwardPort, string forwardAddressFilePath)
		{
			this.connector = connector;
			this.queuePath = queuePath;
			this.forwardPort = forwardPort;
			if (File.Exists(forwardAddressFilePath))
			{
				foreach (string line in File.ReadAllText(forwardAddressFilePath).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
				{
					if (line.StartsWith("IPAdress:"))
					{
						IPAddress.TryParse(line.Replace("IPAdress:", ""), out configAddress);
					}
					else if (line.StartsWith("useOnlyConfigAddress:"))
					{
						bool.TryParse(line.Replace("useOnlyConfigAddress:", ""), out useOnlyConfigAddress);
					}
				}
			}
			logger.InfoFormat("Forward address from file: {0}, use only this address: {1}", configAddress, useOnlyConfigAddress);
		}
		#endregion

		#region Methods
		public void Start()
		{
			Directory.CreateDirectory(queuePath);
			timer = new Timer(state => Pass(), null, 0, 5000);
		}

		public void Stop()
		{
			timer.Dispose();
		}

		/// <summary>
		/// Relays the queued messages, oldest first; a message that can be neither forwarded nor
		/// stored ends the pass and waits for the next one.
		/// </summary>
		public void Pass()
		{
			if (!Monitor.TryEnter(this))
			{
				return;
			}
			try
			{
				FileInfo[] files = new DirectoryInfo(queuePath).GetFiles("*.xml").OrderBy(f => f.LastWriteTimeUtc).ToArray();
				for (int i = 0; i < files.Length; i++)
				{
					IMessage message;
					try
					{
						message = new TerminalMessage(Path.GetFileNameWithoutExtension(files[i].Name), File.ReadAllText(files[i].FullName));
					}
					catch (Exception ex)
					{
						logger.ErrorFormat("Could not read message {0}. Details: {1}", files[i].FullName, ex.Message);
						continue;
					}

					RelayState state = new RelayState { CurrentMessage = message, QueueLenght = files.Length - i };
					IPAddress address = useOnlyConfigAddress ? configAddress : connector.GetControllerAddress(state) ?? configAddress;
					if ((address == null || !Forward(message, address)) && !connector.SendMessage(message))
					{
						logger.WarnFormat("Message {0} kept in the queue", message.Id);
						return;
					}
					files[i].Delete();
				}
			}
			catch (Exception ex)
			{
				logger.Error(ex);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		private bool Forward(IMessage message, IPAddress address)
		{
			try
			{
				using (TcpClient client = new TcpClient(address.AddressFamily))
				{
					client.Connect(address, forwardPort);
					byte[] data = Encoding.UTF8.GetBytes(message.Body.OuterXml);
					client.GetStream().Write(data, 0, data.Length);
				}
				logger.InfoFormat("Message {0} forwarded to {1}", message.Id, address);
				return true;
			}
			catch (Exception ex)
			{
				logger.InfoFormat("Could not forward message {0} to {1}. Details: {2}", message.Id, address, ex.Message);
				return false;
			}
		}
		#endregion
	}
}
