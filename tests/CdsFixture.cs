using System;
using System.Net;
using System.Net.Sockets;
using SyteLio.ServerAccess;
using Xunit;

namespace SyteLio.ServerAccess.Tests
{
	/// <summary>
	/// Starts the stand-in CDS server in the test process on a free localhost port. All tests
	/// share it and run one after another, as some change the static Cache.OutdateMin.
	/// </summary>
	public class CdsFixture : IDisposable
	{
		public String url;
		private CdsServer.Server server_;

		public CdsFixture()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			url = "http://localhost:" + port + "/cds/";
			server_ = new CdsServer.Server(url, "1~Company");
		}

		public void Dispose()
		{
			server_.stop();
		}

		public static ObjectId id(String extension)
		{
			return ObjectIdTools.construct(extension);
		}

		/// <summary>
		/// Runs action with every cached listing counted as outdated, then restores
		/// Cache.OutdateMin.
		/// </summary>
		public static void outdated(Action action)
		{
			double outdateMin = Cache.OutdateMin;
			try
			{
				Cache.OutdateMin = -1;
				action();
			}
			finally
			{
				Cache.OutdateMin = outdateMin;
			}
		}
	}

	[CollectionDefinition("cds")]
	public class CdsCollection : ICollectionFixture<CdsFixture> { }
}
