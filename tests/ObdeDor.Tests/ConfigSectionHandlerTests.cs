/*
 * Checks that the section handler fills the shared ObdeDorConfiguration.Instance and that a later
 * section keeps the values of any attributes it leaves out.
 */
using System.Xml;
using ObdeDor.Config;
using Xunit;

namespace ObdeDor.Tests
{
	public class ConfigSectionHandlerTests
	{
		[Fact]
		public void SectionFillsInstanceAndLeftOutSettingsKeepTheirValues()
		{
			ConfigSectionHandler handler = new ConfigSectionHandler();
			XmlDocument document = new XmlDocument();
			document.LoadXml("<ObdeDor InstanceID='I1' DataUri='http://d/' ServiceUri='http://s/' QueuePath='q' ForwardPort='9100' />");

			Assert.Same(ObdeDorConfiguration.Instance, handler.Create(null, null, document.DocumentElement));
			// This section gives only InstanceID, so the other four settings are expected to keep
			// the first section's values; the null section is expected to change nothing.
			document.LoadXml("<ObdeDor InstanceID='I2' />");
			handler.Create(null, null, document.DocumentElement);
			handler.Create(null, null, null);

			ObdeDorConfiguration settings = ObdeDorConfiguration.Instance;
			Assert.Equal(new object[] { "I2", "http://d/", "http://s/", "q", 9100 },
				new object[] { settings.InstanceID, settings.DataUri, settings.ServiceUri, settings.QueuePath, settings.ForwardPort });
		}
	}
}
