// Stand-in for the CDS server, which can't be had here: a small program that serves the twelve
// web services over SOAP (document/literal) on this machine and keeps what it is given in memory.
// Start: mono CdsServer.exe http://localhost:8090/cds/ [company id]
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Services;
using System.Xml;
using System.Xml.Serialization;
using SyteLio.ServerAccess;

namespace CdsServer
{
	public class Server
	{
		private const String SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
		private HttpListener listener_ = new HttpListener();
		// service name, as in the path, to the stand-in's object for it
		private Hashtable services_ = new Hashtable();

		public static void Main(String[] args)
		{
			new Server(args[0], args.Length > 1 ? args[1] : "1~Company");
			Console.WriteLine("CDS stand-in serving at " + args[0]);
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Serves every service at prefix followed by its name, over one store whose root is
		/// company.
		/// </summary>
		public Server(String prefix, String company)
		{
			Store store = new Store(company);
			foreach (Type type in typeof(Server).Assembly.GetTypes())
			{
				if (type.Name.StartsWith("WS"))
				{
					services_[type.Name] = Activator.CreateInstance(type, store);
				}
			}
			listener_.Prefixes.Add(prefix);
			// Any user and password pass.
			listener_.AuthenticationSchemes = AuthenticationSchemes.Basic;
			listener_.Start();
			Thread thread = new Thread(serve);
			thread.IsBackground = true;
			thread.Start();
		}

		public void stop()
		{
			listener_.Close();
		}

		private void serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener_.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				answer(context);
			}
		}

		private void answer(HttpListenerContext context)
		{
			MemoryStream reply = new MemoryStream();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = new UTF8Encoding(false);
			XmlWriter xml = XmlWriter.Create(reply, settings);
			xml.WriteStartElement("soap", "Envelope", SoapNs);
			xml.WriteStartElement("soap", "Body", SoapNs);
			try
			{
				// The operation's parameters and result are those of the library's proxy of the
				// same name, so that both sides serialize them alike.
				String name = context.Request.Url.Segments[context.Request.Url.Segments.Length - 1];
				Type proxy = null;
				foreach (Type type in typeof(ObjectId).Assembly.GetTypes())
				{
					if (type.Name == name) proxy = type;
				}
				String ns = ((WebServiceBindingAttribute)Attribute.GetCustomAttribute(proxy, typeof(WebServiceBindingAttribute))).Namespace;
				XmlDocument request = new XmlDocument();
				request.Load(context.Request.InputStream);
				XmlNode body = request.GetElementsByTagName("Body", SoapNs)[0].FirstChild;
				while (body.NodeType != XmlNodeType.Element) body = body.NextSibling;
				MethodInfo operation = proxy.GetMethod(body.LocalName);
				ParameterInfo[] parameters = operation.GetParameters();
				String[] names = new String[parameters.Length];
				Type[] types = new Type[parameters.Length];
				for (int i = 0; i < parameters.Length; i++)
				{
					names[i] = parameters[i].Name;
					types[i] = parameters[i].ParameterType;
				}
				object[] args = (object[])serializer(ns, operation.Name, names, types).Deserialize(new XmlNodeReader(body));
				object service = services_[name];
				object result = service.GetType().GetMethod(operation.Name).Invoke(service, args);
				if (operation.ReturnType == typeof(void))
				{
					serializer(ns, operation.Name + "Response", new String[0], new Type[0]).Serialize(xml, new object[0]);
				}
				else
				{
					serializer(ns, operation.Name + "Response", new String[] { operation.Name + "Result" }, new Type[] { operation.ReturnType }).Serialize(xml, new object[] { result });
				}
			}
			catch (Exception e)
			{
				if (e is TargetInvocationException) e = e.InnerException;
				xml.WriteStartElement("soap", "Fault", SoapNs);
				xml.WriteElementString("faultcode", "soap:Server");
				xml.WriteElementString("faultstring", e.Message);
				xml.WriteEndElement();
				context.Response.StatusCode = 500;
			}
			xml.WriteEndElement();
			xml.WriteEndElement();
			xml.Flush();
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.ContentLength64 = reply.Length;
			context.Response.OutputStream.Write(reply.GetBuffer(), 0, (int)reply.Length);
			context.Response.Close();
		}

		private static XmlSerializer serializer(String ns, String element, String[] names, Type[] types)
		{
			XmlReflectionMember[] members = new XmlReflectionMember[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				members[i] = new XmlReflectionMember();
				members[i].MemberName = names[i];
				members[i].MemberType = types[i];
			}
			XmlMembersMapping mapping = new XmlReflectionImporter(ns).ImportMembersMapping(element, ns, members, true);
			return XmlSerializer.FromMappings(new XmlMapping[] { mapping })[0];
		}
	}
}
