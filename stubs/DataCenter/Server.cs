// Stand-in for the data center's database web service, which can't be had. It takes the commands
// that stubs/EZWebserviceWrapper posts and runs the two procedures that ObdeDor's DCConnector calls:
// [Data].[ObdeDor_StatusDataExchange] sets @LocalIP from the store table (one StoreNumber=IP line
// each), [Buffer].[AddLorreVanMessage] stores @Data as <MessageID>.xml in the buffer folder.
// Usage: DataCenter.exe <loopback address>:<port> <store table file> <buffer folder>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace DataCenter
{
	public class Server
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly string storeTablePath;
		private readonly string bufferFolder;

		public Server(string address, string storeTablePath, string bufferFolder)
		{
			this.storeTablePath = storeTablePath;
			this.bufferFolder = bufferFolder;
			listener.Prefixes.Add("http://" + address + "/");
		}

		public static void Main(string[] args)
		{
			new Server(args[0], args[1], args[2]).Start();
			Console.WriteLine("DataCenter listening on {0}", args[0]);
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start()
		{
			Directory.CreateDirectory(bufferFolder);
			listener.Start();
			new Thread(Listen) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		private void Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				string answer;
				try
				{
					answer = Run(XElement.Load(context.Request.InputStream)).ToString();
				}
				catch (Exception ex)
				{
					Console.WriteLine("Error: {0}", ex.Message);
					context.Response.StatusCode = 500;
					answer = ex.Message;
				}
				byte[] data = Encoding.UTF8.GetBytes(answer);
				context.Response.OutputStream.Write(data, 0, data.Length);
				context.Response.Close();
			}
		}

		private XElement Run(XElement command)
		{
			string text = (string)command.Attribute("Text");
			Func<string, string> parameter = name => command.Elements("Parameter").Single(p => (string)p.Attribute("Name") == name).Value;
			XElement result = new XElement("Result");
			if (text.StartsWith("EXEC [Data].[ObdeDor_StatusDataExchange] "))
			{
				string storeNumber = parameter("@StoreNumber");
				Console.WriteLine("Status data from store {0}: {1}", storeNumber, parameter("@StatusData"));
				string localIP = File.ReadAllLines(storeTablePath)
					.Select(line => line.Split(new[] { '=' }, 2))
					.Where(pair => pair.Length == 2 && pair[0].Trim() == storeNumber)
					.Select(pair => pair[1].Trim())
					.FirstOrDefault();
				if (localIP != null)
				{
					result.Add(new XElement("Parameter", new XAttribute("Name", "@LocalIP"), localIP));
				}
			}
			else if (text.StartsWith("EXEC [Buffer].[AddLorreVanMessage] "))
			{
				File.WriteAllText(Path.Combine(bufferFolder, parameter("@MessageID") + ".xml"), parameter("@Data"));
				Console.WriteLine("Stored message {0}", parameter("@MessageID"));
			}
			else
			{
				throw new InvalidOperationException("Unknown command: " + text);
			}
			return result;
		}
	}
}
