// Runs the web service stand-in (WebService.cs) on 127.0.0.1 until Enter: `dotnet run [port]`.
// Give the printed base URL to the program as its argument (Preference.WebServiceUrl), or put it in the clip's web log user data.
using System;

namespace WebServiceStandIn
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			using var service = new WebService(args.Length > 0 ? int.Parse(args[0]) : 0).start();
			Console.WriteLine("web service stand-in at {0}", service.BaseUrl);
			Console.ReadLine();
		}
	}
}
