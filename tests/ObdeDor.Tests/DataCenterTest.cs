/*
 * xUnit builds a new instance for every test, so each test gets its own folder, store table and
 * server, and Dispose removes them. The assembly attribute runs the tests one after another.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObdeDor.Tests
{
	/// <summary>
	/// Starts the DataCenter stand-in on a free loopback port for each test, with store 1234 at
	/// 127.0.0.1 and store 5678 at 127.0.0.2.
	/// </summary>
	public abstract class DataCenterTest : IDisposable
	{
		protected readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		protected readonly string bufferFolder;
		protected readonly string dataCenterUri;
		/// <summary>
		/// Nothing is started on this port, so requests to it fail as if the data center did not
		/// answer.
		/// </summary>
		protected readonly string silentUri = "http://127.0.0.1:" + FreePort() + "/";
		private readonly DataCenter.Server server;

		protected DataCenterTest()
		{
			Directory.CreateDirectory(folder);
			File.WriteAllLines(Path.Combine(folder, "stores.txt"), new[] { "1234=127.0.0.1", "5678=127.0.0.2" });
			bufferFolder = Path.Combine(folder, "buffer");
			string address = "127.0.0.1:" + FreePort();
			dataCenterUri = "http://" + address + "/";
			server = new DataCenter.Server(address, Path.Combine(folder, "stores.txt"), bufferFolder);
			server.Start();
		}

		/// <summary>
		/// Binding to port 0 lets the system pick a free loopback port, which is then released so
		/// another listener can take it.
		/// </summary>
		protected static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		protected void StopDataCenter()
		{
			server.Stop();
		}

		public virtual void Dispose()
		{
			server.Stop();
			Directory.Delete(folder, true);
		}
	}
}
