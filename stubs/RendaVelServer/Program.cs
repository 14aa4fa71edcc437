// Stand-in for the brake tester's server program: see BrakeTesterServer.
// Usage: RendaVelServer [--port 26262] [--pin N] [--archive folder] [--version N]
using System;
using System.Linq;
using System.Threading;
using Core.Consts;

namespace RendaVelServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
			var port = Option("--port") == null ? Consts.DefaultPort : int.Parse(Option("--port"));
			var pin = Option("--pin") == null ? (int?)null : int.Parse(Option("--pin"));
			var version = Option("--version") == null ? 0 : int.Parse(Option("--version"));

			var server = new BrakeTesterServer(port, pin, Option("--archive"), version);
			server.FrameReceived += Console.WriteLine;
			server.Start();
			Console.Error.WriteLine("Brake-tester stand-in listening on 127.0.0.1:" + server.Port);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (line.Trim().Length >= 3)
					server.Send(line.Trim());
			}
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
