/*
 * Tests DCConnector's address lookup and message storing against the test data center, and against
 * silentUri, where nothing listens.
 */
using System.IO;
using System.Net;
using ObdeDor.TerminalData;
using Xunit;

namespace ObdeDor.Tests
{
	public class DCConnectorTests : DataCenterTest
	{
		private static RelayState State(string text)
		{
			return new RelayState { CurrentMessage = new TerminalMessage("m1", text), QueueLenght = 1 };
		}

		[Fact]
		public void GetControllerAddressGivesTheStoreAddress()
		{
			DCConnector connector = new DCConnector(dataCenterUri, dataCenterUri);

			Assert.Equal(IPAddress.Parse("127.0.0.2"), connector.GetControllerAddress(State("<M StoreNumber='5678' TerminalNumber='7' />")));
		}

		[Fact]
		public void GetControllerAddressFailuresGiveNull()
		{
			DCConnector connector = new DCConnector(dataCenterUri, dataCenterUri);

			// Three failures are each expected to give null rather than throw: no StoreNumber
			// attribute, a store missing from the table, and a data center that does not answer.
			Assert.Null(connector.GetControllerAddress(State("<M TerminalNumber='7' />")));
			Assert.Null(connector.GetControllerAddress(State("<M StoreNumber='9999' />")));
			Assert.Null(new DCConnector(silentUri, silentUri).GetControllerAddress(State("<M StoreNumber='5678' />")));
		}

		[Fact]
		public void SendMessageStoresTheMessageAndGivesFalseWhenTheDataCenterDoesNotAnswer()
		{
			TerminalMessage message = new TerminalMessage("m1", "<M StoreNumber='1234'>Hello</M>");

			Assert.True(new DCConnector(dataCenterUri, dataCenterUri).SendMessage(message));
			// The buffer file is expected to hold the body as OuterXml writes it, so the single
			// quotes of the source come back as double quotes.
			Assert.Equal(message.Body.OuterXml, File.ReadAllText(Path.Combine(bufferFolder, "m1.xml")));
			Assert.False(new DCConnector(silentUri, silentUri).SendMessage(message));
		}
	}
}
