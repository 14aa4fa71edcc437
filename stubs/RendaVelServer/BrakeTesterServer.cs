// Stand-in for the Garvolor brake tester's server program (which can't be had here): it listens on
// 127.0.0.1, serves each connection it takes (a probe that closes at once is harmless), answers PIN and CAV by itself, and sends the
// lines it is given to the client that has given the right PIN.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Client;
using Core.Consts;
using Newtonsoft.Json;

namespace RendaVelServer
{
	public class BrakeTesterServer
	{
		readonly TcpListener listener;
		readonly int? pin;
		readonly string archive;
		readonly int version;
		readonly object gate = new object();
		readonly List<TcpClient> clients = new List<TcpClient>();
		Stream validated;

		/// <summary>Each frame the client sends, as one line: CODE json.</summary>
		public event Action<string> FrameReceived;

		public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

		public BrakeTesterServer(int port, int? pin, string archive, int version)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			this.pin = pin;
			this.archive = archive;
			this.version = version;
		}

		public void Start()
		{
			listener.Start();
			new Thread(AcceptLoop) { IsBackground = true }.Start();
		}

		/// <summary>Stops listening and drops the connected clients.</summary>
		public void Stop()
		{
			listener.Stop();
			lock (gate)
				clients.ForEach(c => c.Dispose());
		}

		void AcceptLoop()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				lock (gate)
					clients.Add(client);
				new Thread(() => Serve(client)) { IsBackground = true }.Start();
			}
		}

		void Serve(TcpClient client)
		{
			Stream stream = null;
			try
			{
				stream = client.GetStream();
				while (true)
				{
					var (code, json) = Frames.ReadAsync(stream).GetAwaiter().GetResult();
					FrameReceived?.Invoke((code + " " + json).TrimEnd());
					Answer(stream, code, json);
				}
			}
			catch (Exception)
			{
				// the client went away, or the server was stopped
			}
			finally
			{
				lock (gate)
				{
					clients.Remove(client);
					if (validated == stream)
						validated = null;
				}
				client.Dispose();
			}
		}

		void Answer(Stream stream, string code, string json)
		{
			if (code == Consts.PINValidationRequest)
			{
				var right = JsonConvert.DeserializeObject<int>(json) == pin;
				if (right)
					lock (gate)
						validated = stream;
				Write(stream, right ? Consts.ValidationOK : Consts.WrongPIN, "");
			}
			else if (code == Consts.CheckArchiveVersion && archive != null && JsonConvert.DeserializeObject<int>(json) != version)
			{
				Write(stream, Consts.NewArchive, JsonConvert.SerializeObject(new { Version = version, Zip = ZipArchiveFolder() }));
			}
		}

		byte[] ZipArchiveFolder()
		{
			using (var zip = new MemoryStream())
			{
				using (var writer = new ZipArchive(zip, ZipArchiveMode.Create))
				{
					foreach (var file in Directory.GetFiles(archive, "*", SearchOption.AllDirectories))
						writer.CreateEntryFromFile(file, Path.GetRelativePath(archive, file).Replace('\\', '/'));
				}
				return zip.ToArray();
			}
		}

		static void Write(Stream stream, string code, string json) => Frames.WriteAsync(stream, code, json).GetAwaiter().GetResult();

		/// <summary>Sends a line, CODE json, to the client that has given the right PIN, waiting for one.</summary>
		public void Send(string line)
		{
			var code = line.Substring(0, 3);
			var json = line.Length > 4 ? line.Substring(4) : "";
			while (true)
			{
				Stream stream;
				lock (gate)
					stream = validated;
				if (stream != null)
				{
					try
					{
						Write(stream, code, json);
						return;
					}
					catch (Exception e) when (e is IOException || e is ObjectDisposedException)
					{
					}
				}
				Thread.Sleep(50);
			}
		}
	}
}
