/*
 * Returns the shared ObdeDorConfiguration instance, loading it from the config section's XML when
 * one is given.
 */
using System.Configuration;
using System.Xml;

namespace ObdeDor.Config
{
	public class ConfigSectionHandler : IConfigurationSectionHandler
	{
		public object Create(object parent, object configContext, XmlNode section)
		{
			ObdeDorConfiguration settings = ObdeDorConfiguration.Instance;

			if (section != null)
			{
				settings.Load(section);
			}

			return settings;
		}
	}

}
