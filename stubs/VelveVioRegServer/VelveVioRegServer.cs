// Stand-in for the VelveVio update and registration server (the maker's closed service behind
// RegServiceReference.IVelveVioRegService, which cannot be had). It answers on
// http://127.0.0.1:8733/VelveVioRegService (BasicHttpBinding) and serves the update package itself
// at http://127.0.0.1:8733/Packages/<file name>. It offers the package to a GUI older than the newest
// version it is started with, and refuses every licence registration.
// Start: mono VelveVioRegServer.exe <newest version, e.g. 8.1> <package file>
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.ServiceModel;
using VelveVio.Common;

namespace VelveVioRegServer
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	public class VelveVioRegService : RegServiceReference.IVelveVioRegService
	{
		private const string baseAddress = "http://127.0.0.1:8733/";
		private readonly double newestVersion;
		private readonly string packageFile;

		public VelveVioRegService(double newestVersion, string packageFile)
		{
			this.newestVersion = newestVersion;
			this.packageFile = packageFile;
		}

		public bool IsServiceRunning()
		{
			return true;
		}

		/// <summary>
		/// The parameter is "key;;machine;;name;;version;;edition", encrypted; answers the package URL or "" when up to date.
		/// </summary>
		public string GetUpdatePackageUrl(string parameter)
		{
			double version = double.Parse(Encryption.Decrypt(parameter).Split(new[] { ";;" }, StringSplitOptions.None)[3]);
			return version < newestVersion ? baseAddress + "Packages/" + Path.GetFileName(packageFile) : "";
		}

		public string RegisterLicense(string parameter)
		{
			return "Registration refused: this server registers no licence.";
		}

		static void Main(string[] args)
		{
			VelveVioRegService service = new VelveVioRegService(double.Parse(args.Length > 0 ? args[0] : Singleton.ApplicationProductionVersion, CultureInfo.InvariantCulture),
				Path.GetFullPath(args.Length > 1 ? args[1] : "IxviVex.exe"));
			ServiceHost host = new ServiceHost(service, new Uri(baseAddress + "VelveVioRegService"));
			host.AddServiceEndpoint(typeof(RegServiceReference.IVelveVioRegService), new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact }, "");
			host.Open();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(baseAddress + "Packages/");
			listener.Start();
			Console.WriteLine("Update and registration stand-in at " + baseAddress + "VelveVioRegService, newest version " + service.newestVersion + ", package " + service.packageFile);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					if (Path.GetFileName(context.Request.Url.AbsolutePath) == Path.GetFileName(service.packageFile) && File.Exists(service.packageFile))
					{
						byte[] data = File.ReadAllBytes(service.packageFile);
						context.Response.ContentLength64 = data.Length;
						context.Response.OutputStream.Write(data, 0, data.Length);
					}
					else
						context.Response.StatusCode = 404;
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
				}
				context.Response.Close();
			}
		}
	}
}
