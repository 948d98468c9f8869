// Stand-in for the client library of the data center's database web service, which can't be had.
// Execute posts the command text and its parameters as XML over HTTP to the uri and fills the
// output parameters from the answer (see stubs/DataCenter).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace EZWebserviceWrapper
{
	public delegate void LogError(string message, Exception exception);
	public delegate void LogWarning(string message);
	public delegate void LogInfo(string message);

	public class WSDBParameter
	{
		public WSDBParameter(string name, object value, SqlDbType type, ParameterDirection direction, int size = 0)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }
		public object Value { get; set; }
	}

	public class WSDBParameterCollection : List<WSDBParameter>
	{
		public WSDBParameter this[string name]
		{
			get { return Find(p => p.Name == name); }
		}
	}

	public class WSDB2
	{
		private string uri;
		private string commandText;
		private int timeout;

		public WSDB2(string uri, string commandText, int commandTimeout, int timeout)
		{
			this.uri = uri;
			this.commandText = commandText;
			this.timeout = timeout;
			Parameters = new WSDBParameterCollection();
		}

		public event LogError OnError;
		public event LogWarning OnWarning;
		public event LogInfo OnInfo;

		public WSDBParameterCollection Parameters { get; private set; }

		public void Execute()
		{
			try
			{
				XElement command = new XElement("Command", new XAttribute("Text", commandText),
					Parameters.Select(p => new XElement("Parameter", new XAttribute("Name", p.Name), Convert.ToString(p.Value))));

				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
				request.Method = "POST";
				request.Timeout = timeout * 1000;
				using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
				{
					writer.Write(command);
				}
				XElement result;
				using (WebResponse response = request.GetResponse())
				{
					result = XElement.Load(response.GetResponseStream());
				}
				foreach (XElement output in result.Elements("Parameter"))
				{
					Parameters[(string)output.Attribute("Name")].Value = output.Value;
				}
				if (OnInfo != null)
					OnInfo("Executed " + commandText);
			}
			catch (Exception ex)
			{
				if (OnError != null)
					OnError("Execute failed: " + ex.Message, ex);
				throw;
			}
		}
	}
}
