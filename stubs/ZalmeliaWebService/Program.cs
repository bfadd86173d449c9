// Stands in for the product's web service host (ZalmeliaWebServices.asmx, SOAP 1.1 document/literal wrapped, namespace
// "http://www.zalmelia.example/ZalmeliaWebService"), which can't be had. An HttpListener on 127.0.0.1 answers POSTs on
// any path, dispatches on the body element (or the SOAPAction header) to Service, and writes the response envelope the
// client's wsdl.exe proxy (004 com.zalmelia.www.cs) reads back.
// Start: mono ZalmeliaWebService.exe [port]   (port default: appSetting "Port", 8731)
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace ZalmeliaWebService
{
	public static class Program
	{
		public const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
		public const string ServiceNs = "http://www.zalmelia.example/ZalmeliaWebService";

		public static int Main(string[] args)
		{
			int port = int.Parse(args.Length > 0 ? args[0] : (ConfigurationManager.AppSettings["Port"] ?? "8731"));
			string baseDir = AppDomain.CurrentDomain.BaseDirectory;
			Service service = new Service(baseDir);

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			listener.Start();
			Console.WriteLine("ZalmeliaWebService listening on http://127.0.0.1:{0}/ZalmeliaWebServices.asmx", port);
			while (listener.IsListening)
			{
				HttpListenerContext context = listener.GetContext();
				ThreadPool.QueueUserWorkItem(delegate { Handle(service, context); });
			}
			return 0;
		}

		static void Handle(Service service, HttpListenerContext context)
		{
			int status = 200;
			string body;
			try
			{
				if (context.Request.HttpMethod != "POST")
				{
					status = 405;
					body = Fault("soap:Client", "Only SOAP 1.1 POST requests are served");
				}
				else
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(context.Request.InputStream);
					XmlElement op = OperationElement(doc);
					string name = op != null ? op.LocalName : ActionName(context.Request.Headers["SOAPAction"]);
					SoapResponse response = new SoapResponse(name);
					if (!service.Invoke(name, new SoapRequest(op), response))
					{
						status = 500;
						body = Fault("soap:Client", "Unknown method: " + name);
					}
					else
						body = response.ToString();
				}
			}
			catch (XmlException e)
			{
				status = 500;
				body = Fault("soap:Client", "Malformed request: " + e.Message);
			}
			catch (Exception e)
			{
				status = 500;
				body = Fault("soap:Server", e.Message);
			}

			try
			{
				byte[] bytes = new UTF8Encoding(false).GetBytes(body);
				context.Response.StatusCode = status;
				context.Response.ContentType = "text/xml; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine("Failed to answer: " + e.Message);
			}
		}

		static XmlElement OperationElement(XmlDocument doc)
		{
			XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("soap", SoapNs);
			XmlNode bodyNode = doc.SelectSingleNode("/soap:Envelope/soap:Body", ns);
			if (bodyNode == null)
				throw new XmlException("no soap:Envelope/soap:Body");
			foreach (XmlNode n in bodyNode.ChildNodes)
				if (n is XmlElement)
					return (XmlElement)n;
			return null;
		}

		static string ActionName(string soapAction)
		{
			string action = (soapAction ?? string.Empty).Trim('"');
			return action.Substring(action.LastIndexOf('/') + 1);
		}

		static string Fault(string code, string text)
		{
			StringBuilder sb = new StringBuilder();
			using (XmlWriter x = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				x.WriteStartElement("soap", "Envelope", SoapNs);
				x.WriteStartElement("soap", "Body", SoapNs);
				x.WriteStartElement("soap", "Fault", SoapNs);
				x.WriteElementString("faultcode", code);
				x.WriteElementString("faultstring", text);
				x.WriteEndElement();
				x.WriteEndElement();
				x.WriteEndElement();
			}
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + sb;
		}
	}

	// Reads the parameters of a wrapped request element by their local names.
	public class SoapRequest
	{
		const string XsiNs = "http://www.w3.org/2001/XMLSchema-instance";
		readonly XmlElement _op;

		public SoapRequest(XmlElement op) { _op = op; }

		public XmlElement Child(string name) { return Child(_op, name); }

		public static XmlElement Child(XmlElement parent, string name)
		{
			if (parent == null)
				return null;
			foreach (XmlNode n in parent.ChildNodes)
			{
				XmlElement e = n as XmlElement;
				if (e != null && e.LocalName == name && e.GetAttribute("nil", XsiNs) != "true")
					return e;
			}
			return null;
		}

		public static string Text(XmlElement parent, string name)
		{
			XmlElement e = Child(parent, name);
			return e == null ? null : e.InnerText;
		}

		public static byte[] Bytes(XmlElement parent, string name)
		{
			string s = Text(parent, name);
			return s == null ? null : Convert.FromBase64String(s.Trim());
		}

		public static long Long(XmlElement parent, string name)
		{
			string s = Text(parent, name);
			return string.IsNullOrEmpty(s) ? 0 : XmlConvert.ToInt64(s.Trim());
		}

		public static T Enum<T>(XmlElement parent, string name)
		{
			string s = Text(parent, name);
			return string.IsNullOrEmpty(s) ? default(T) : (T)System.Enum.Parse(typeof(T), s.Trim());
		}

		public string Str(string name) { return Text(_op, name); }
		public byte[] Bytes(string name) { return Bytes(_op, name); }
		public long Long(string name) { return Long(_op, name); }
		public int Int(string name) { return (int)Long(_op, name); }
		public bool Bool(string name) { string s = Str(name); return s != null && XmlConvert.ToBoolean(s.Trim()); }
		public T Enum<T>(string name) { return Enum<T>(_op, name); }
	}

	// Writes <OpResponse xmlns=ServiceNs><OpResult/>out parameters...</OpResponse> in a SOAP 1.1 envelope.
	public class SoapResponse
	{
		readonly StringBuilder _sb = new StringBuilder();
		readonly XmlWriter _x;

		public SoapResponse(string operation)
		{
			_x = XmlWriter.Create(_sb, new XmlWriterSettings { OmitXmlDeclaration = true });
			_x.WriteStartElement("soap", "Envelope", Program.SoapNs);
			_x.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
			_x.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
			_x.WriteStartElement("soap", "Body", Program.SoapNs);
			_x.WriteStartElement(operation + "Response", Program.ServiceNs);
		}

		public SoapResponse Start(string name) { _x.WriteStartElement(name, Program.ServiceNs); return this; }
		public SoapResponse End() { _x.WriteEndElement(); return this; }

		public SoapResponse Value(string name, string value)
		{
			if (value != null)
				_x.WriteElementString(name, Program.ServiceNs, value);
			return this;
		}

		public SoapResponse Value(string name, byte[] value) { return Value(name, value == null ? null : Convert.ToBase64String(value)); }
		public SoapResponse Value(string name, bool value) { return Value(name, XmlConvert.ToString(value)); }
		public SoapResponse Value(string name, long value) { return Value(name, XmlConvert.ToString(value)); }
		public SoapResponse Value(string name, DateTime value) { return Value(name, XmlConvert.ToString(value, XmlDateTimeSerializationMode.RoundtripKind)); }
		public SoapResponse Value(string name, Enum value) { return Value(name, value.ToString()); }

		public override string ToString()
		{
			_x.WriteEndElement();
			_x.WriteEndElement();
			_x.WriteEndElement();
			_x.Flush();
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + _sb;
		}
	}
}
