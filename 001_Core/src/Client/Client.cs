/*
 * Opens a TCP session to a server and turns its frames into events. ProbingAsync only lists hosts
 * on the device's /24 that accept a connection. ConnectAsync opens the session and starts a
 * background loop that reads frames with Frames and raises events through dispatch. Each Send
 * method writes one JSON frame under writeLock. Read and write failures both go through fail,
 * which decides under _lock whether Error is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Core;
using Core.Consts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Client
{
	/// <summary>
	/// Client TCP del banco prova freni: probing, connessione, comandi al server ed eventi dai suoi messaggi
	/// </summary>
	public class Client
	{
		private readonly Configuration configuration;
		private readonly object _lock = new object();
		private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
		private TcpClient connection;
		private TcpClient failedConnection;
		private bool disconnected;

		public event Action ValidationOk;
		public event Action WrongPIN;
		public event Action<int, byte[]> NewArchive;
		public event Action<long, long> DownloadProgress;
		public event Action<Layout> SetLayout;
		public event Action<MainButtons> SetMainButton;
		public event Action<List<MenuItem>> SetMenuItem;
		public event Action<UserInput> SetRequestUserInput;
		public event Action<ControlProperties> SetNewValue;
		public event Action Error;

		public Client(Configuration configuration)
		{
			this.configuration = configuration;
		}

		/// <summary>
		/// Prova ogni indirizzo .1-.254 della /24 del dispositivo sulla porta della configurazione
		/// </summary>
		public async Task<List<ServerInfo>> ProbingAsync(string deviceAddress)
		{
			try
			{
				var bytes = IPAddress.Parse(deviceAddress).GetAddressBytes();
				var probes = Enumerable.Range(1, 254).Select(i => probeAsync(bytes[0] + "." + bytes[1] + "." + bytes[2] + "." + i));
				return (await Task.WhenAll(probes)).Where(s => s != null).ToList();
			}
			catch (Exception)
			{
				return new List<ServerInfo>();
			}
		}

		private async Task<ServerInfo> probeAsync(string ip)
		{
			// The probe socket is disposed as soon as the attempt ends, so a listed server was
			// only reachable and no session is kept. A refusal, an unreachable host or the timeout
			// each give null.
			using (var probe = new TcpClient())
			using (var cts = new CancellationTokenSource(configuration.ProbeTimeout))
			{
				try
				{
					await probe.ConnectAsync(ip, configuration.Port, cts.Token);
					return new ServerInfo { IPAddress = ip, Port = configuration.Port, ServerType = ServerType.Probing };
				}
				catch (Exception)
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Si connette al server (eccezione se non riesce), poi legge i suoi messaggi in background
		/// </summary>
		public async Task ConnectAsync(string ip, int port)
		{
			var newConnection = new TcpClient();
			// On failure or timeout the new socket is disposed and the exception rethrown, and the
			// current connection stays as it was.
			try
			{
				using (var cts = new CancellationTokenSource(configuration.ConnectTimeout))
				{
					await newConnection.ConnectAsync(ip, port, cts.Token);
				}
			}
			catch
			{
				newConnection.Dispose();
				throw;
			}
			TcpClient old;
			lock (_lock)
			{
				old = connection;
				connection = newConnection;
				disconnected = false;
			}
			// Disposing the old socket makes its read loop throw, and fail ignores that socket
			// because it no longer equals connection.
			old?.Dispose();
			_ = Task.Run(() => readLoop(newConnection));
		}

		public void Disconnect()
		{
			lock (_lock)
			{
				// This is set before disposing, so the exception this causes in the read loop
				// raises no Error.
				disconnected = true;
			}
			connection?.Dispose();
		}

		private async Task readLoop(TcpClient tcp)
		{
			try
			{
				var stream = tcp.GetStream();
				while (true)
				{
					// Only NewArchive frames report progress, as (total, position) after each
					// chunk.
					var (code, json) = await Frames.ReadAsync(stream, (c, total, position) =>
					{
						if (c == Consts.NewArchive)
							DownloadProgress?.Invoke(total, position);
					});
					// An exception from deserializing or from an event handler also ends the loop
					// and goes to fail, so no more frames are read on this connection.
					dispatch(code, json);
				}
			}
			catch (Exception)
			{
				fail(tcp);
			}
		}

		private void dispatch(string code, string json)
		{
			switch (code)
			{
				case Consts.ValidationOK:
					ValidationOk?.Invoke();
					break;
				case Consts.WrongPIN:
					WrongPIN?.Invoke();
					break;
				case Consts.NewArchive:
					var archive = JObject.Parse(json);
					// A missing Version or Zip field makes this throw, which ends the read loop.
					NewArchive?.Invoke((int)archive["Version"], archive["Zip"].ToObject<byte[]>());
					break;
				case Consts.SetLayout:
					SetLayout?.Invoke(JsonConvert.DeserializeObject<Layout>(json));
					break;
				case Consts.SetMainButton:
					SetMainButton?.Invoke(JsonConvert.DeserializeObject<MainButtons>(json));
					break;
				case Consts.SetMenuItem:
					SetMenuItem?.Invoke(JsonConvert.DeserializeObject<List<MenuItem>>(json));
					break;
				case Consts.RequestUserInput:
					SetRequestUserInput?.Invoke(JsonConvert.DeserializeObject<UserInput>(json));
					break;
				case Consts.SetNewValue:
					SetNewValue?.Invoke(JsonConvert.DeserializeObject<ControlProperties>(json));
					break;
			}
		}

		/// <summary>
		/// Error una sola volta per connessione, e mai dopo Disconnect()
		/// </summary>
		private void fail(TcpClient tcp)
		{
			lock (_lock)
			{
				// A null socket and one already replaced by ConnectAsync also stay silent.
				if (tcp == null || tcp != connection || disconnected || tcp == failedConnection)
					return;
				failedConnection = tcp;
			}
			Error?.Invoke();
		}

		private async Task sendAsync(string code, object payload)
		{
			// The socket is captured before waiting for writeLock, so a send queued before a
			// reconnect goes to the old socket, and a failure there is ignored. Before any
			// connection this is null: the exception is caught, fail ignores null, and the send is
			// dropped.
			var tcp = connection;
			await writeLock.WaitAsync();
			try
			{
				// A null payload becomes an empty body of length zero.
				await Frames.WriteAsync(tcp.GetStream(), code, payload == null ? string.Empty : JsonConvert.SerializeObject(payload));
			}
			catch (Exception)
			{
				fail(tcp);
			}
			finally
			{
				writeLock.Release();
			}
		}

		public Task SendPINCommandAsync(int pin) => sendAsync(Consts.PINValidationRequest, pin);
		public Task SendCheckZipVersionAsync(int version) => sendAsync(Consts.CheckArchiveVersion, version);
		public Task SendNewArchiveArrived() => sendAsync(Consts.NewArchiveArrived, null);
		public Task SendLayoutArrived() => sendAsync(Consts.LayoutArrived, null);
		public Task SendMainButtonArrived() => sendAsync(Consts.MainButtonArrived, null);
		public Task SendMenuItemArrived() => sendAsync(Consts.MenuItemArrived, null);
		public Task SendTapOnImage(ClickEventArgs e) => sendAsync(Consts.TapOnImage, e);
		public Task SendTapOnControl(ClickEventArgs e) => sendAsync(Consts.TapOnControl, e);
		public Task SendTapOnMainButton(MainButtonEventArgs e) => sendAsync(Consts.TapOnMainButton, e);
		public Task SendTapOnMenuItem(MenuItemEventArgs e) => sendAsync(Consts.TapOnMenuItem, e);
		public Task SendInput(RequestInputEventArgs e) => sendAsync(Consts.ResponseUserInput, e);
	}
}
