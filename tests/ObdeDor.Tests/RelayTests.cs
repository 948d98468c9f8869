/*
 * Calls Relay.Pass directly, with a loopback listener as the store controller, and checks whether
 * each queued message is forwarded, stored in the buffer or left in the queue.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace ObdeDor.Tests
{
	public class RelayTests : DataCenterTest
	{
		private readonly TcpListener controller = new TcpListener(IPAddress.Loopback, 0);
		private readonly string queue;
		private readonly string forwardAddressFile;

		public RelayTests()
		{
			queue = Directory.CreateDirectory(Path.Combine(folder, "queue")).FullName;
			forwardAddressFile = Path.Combine(folder, "ObdeDorForwardAddress.txt");
			controller.Start();
		}

		private Relay NewRelay(string uri, int forwardPort)
		{
			return new Relay(new DCConnector(uri, uri), queue, forwardPort, forwardAddressFile);
		}

		private void Queue(string id, string text)
		{
			File.WriteAllText(Path.Combine(queue, id + ".xml"), text);
		}

		public override void Dispose()
		{
			controller.Stop();
			base.Dispose();
		}

		/// <summary>
		/// Pass runs synchronously, so the relay's connection is already pending. ReadToEnd returns
		/// once Forward disposes its client.
		/// </summary>
		private string Received()
		{
			Assert.True(controller.Pending());
			using (TcpClient client = controller.AcceptTcpClient())
			{
				return new StreamReader(client.GetStream()).ReadToEnd();
			}
		}

		[Fact]
		public void MessageReachesTheDataCenterAddressAndUnreadableFileStays()
		{
			// This file is not XML, so TerminalMessage throws and Pass skips it, leaving it in the
			// queue, while m1 is still relayed.
			Queue("bad", "not xml");
			Queue("m1", "<M StoreNumber='1234'>Hello</M>");

			NewRelay(dataCenterUri, ((IPEndPoint)controller.LocalEndpoint).Port).Pass();

			Assert.Equal("<M StoreNumber=\"1234\">Hello</M>", Received());
			Assert.Equal(new[] { "bad.xml" }, Directory.GetFiles(queue).Select(Path.GetFileName));
		}

		[Fact]
		public void UseOnlyConfigAddressOverridesTheDataCenterAddress()
		{
			File.WriteAllText(forwardAddressFile, "IPAdress:127.0.0.1\r\nuseOnlyConfigAddress:True\r\n");
			Queue("m1", "<M StoreNumber='5678'>Hello</M>");

			NewRelay(dataCenterUri, ((IPEndPoint)controller.LocalEndpoint).Port).Pass();

			Assert.Equal("<M StoreNumber=\"5678\">Hello</M>", Received());
			Assert.Empty(Directory.GetFiles(bufferFolder));
		}

		[Fact]
		public void MessageIsStoredWithoutControllerAndStaysWithoutDataCenter()
		{
			Queue("m1", "<M StoreNumber='1234'>Hello</M>");
			// Nothing listens on this port, so Forward fails and the message goes to the data
			// center buffer.
			NewRelay(dataCenterUri, FreePort()).Pass();

			Assert.True(File.Exists(Path.Combine(bufferFolder, "m1.xml")));
			Assert.Empty(Directory.GetFiles(queue));

			Queue("m2", "<M StoreNumber='1234'>Hello</M>");
			// There is no address file and silentUri does not answer, so storing fails and Pass
			// keeps m2.
			NewRelay(silentUri, FreePort()).Pass();

			Assert.True(File.Exists(Path.Combine(queue, "m2.xml")));
		}
	}
}
