/*
 * Runs the network client against a real BrakeTesterServer that is built fresh for each test. Each
 * server gets its own temp archive folder holding one 200000-byte random image. The server's
 * FrameReceived event puts every incoming line into a blocking queue, and NextFrame reads that
 * queue in arrival order. Tests connect, send a PIN and then other commands, and check either the
 * frames the server saw or the client events that came back. xUnit builds a new instance per test,
 * so the constructor and Dispose bracket each test and the folder is deleted afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Core;
using RendaVelServer;
using Xunit;

namespace RendaVel.Tests
{
	public class ClientTests : IDisposable
	{
		readonly BrakeTesterServer server;
		readonly BlockingCollection<string> received = new BlockingCollection<string>();
		/// <summary>
		/// Every test in the instance shares this client; the probing test builds its own client
		/// because it needs a Port setting.
		/// </summary>
		readonly Client.Client client = new Client.Client(new Client.Configuration { ConnectTimeout = 2000, ProbeTimeout = 1000 });
		/// <summary>
		/// A Guid in the name keeps each test's folder apart from other runs in the same temp
		/// directory.
		/// </summary>
		readonly string archive = Path.Combine(Path.GetTempPath(), "rv-archive-" + Guid.NewGuid());

		public ClientTests()
		{
			// The image goes under pics/keys so that the served zip has the entry
			// pics/keys/k1.png, which NewArchiveArrivesWithItsProgress reads back. Seeding Random
			// with 1 gives the same bytes on every run.
			Directory.CreateDirectory(Path.Combine(archive, "pics", "keys"));
			var image = new byte[200000];
			new Random(1).NextBytes(image);
			File.WriteAllBytes(Path.Combine(archive, "pics", "keys", "k1.png"), image);
			// The tests never use a fixed port and always read server.Port. They treat 1234 as the
			// accepted PIN and 5 as the server's archive version.
			server = new BrakeTesterServer(0, 1234, archive, 5);
			// The handler is attached before Start, so the queue catches the first frame from any
			// client.
			server.FrameReceived += received.Add;
			server.Start();
		}

		public void Dispose()
		{
			server.Stop();
			Directory.Delete(archive, true);
		}

		/// <summary>
		/// Fails the test if the task has not finished within 10000 ms. Assert.Same checks that
		/// WhenAny returned the task itself and not the delay. The second await then returns the
		/// result or rethrows the task's exception.
		/// </summary>
		internal static async Task<T> Within<T>(Task<T> task)
		{
			Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000)));
			return await task;
		}

		string NextFrame()
		{
			// Waits up to 10000 ms, so a missing frame fails with this message instead of hanging.
			Assert.True(received.TryTake(out var line, 10000), "no frame reached the server");
			return line;
		}

		/// <summary>
		/// The handlers are attached before connecting so the reply cannot come before anyone
		/// listens. The client is shared, so handlers from earlier calls stay attached.
		/// TrySetResult on their already-completed sources is ignored. Returns true on ValidationOk
		/// and false on WrongPIN.
		/// </summary>
		async Task<bool> ConnectWithPin(int pin)
		{
			var answer = new TaskCompletionSource<bool>();
			client.ValidationOk += () => answer.TrySetResult(true);
			client.WrongPIN += () => answer.TrySetResult(false);
			await client.ConnectAsync("127.0.0.1", server.Port);
			await client.SendPINCommandAsync(pin);
			return await Within(answer.Task);
		}

		[Fact]
		public async Task RightPinIsValidatedAndWrongPinIsRefused()
		{
			// The same client first gets refused with 99, then connects again with 1234. The
			// server logs the refused attempt as the frame "PIN 99".
			Assert.False(await ConnectWithPin(99));
			Assert.Equal("PIN 99", NextFrame());
			Assert.True(await ConnectWithPin(1234));
		}

		[Fact]
		public async Task ConnectingWhereNoServerListensThrows()
		{
			// With the server stopped nothing answers on its port. ThrowsAnyAsync accepts any
			// exception type.
			server.Stop();
			await Assert.ThrowsAnyAsync<Exception>(() => client.ConnectAsync("127.0.0.1", server.Port));
		}

		[Fact]
		public async Task NewArchiveArrivesWithItsProgress()
		{
			var positions = new List<long>();
			var archiveArrived = new TaskCompletionSource<(int, byte[])>();
			// Each progress report is scaled to per mille with long arithmetic. For example,
			// position 50 of total 200 gives 50*1000/200 = 250, and the last report, where
			// position equals total, gives 1000.
			client.DownloadProgress += (total, position) => positions.Add(position * 1000 / total);
			client.NewArchive += (version, zip) => archiveArrived.TrySetResult((version, zip));
			Assert.True(await ConnectWithPin(1234));
			// -1 differs from the server's version 5, so the server answers with its archive.
			await client.SendCheckZipVersionAsync(-1);

			var (version, bytes) = await Within(archiveArrived.Task);
			Assert.Equal(5, version);
			// The received bytes must form a complete zip whose entry has the original 200000-byte
			// uncompressed length.
			using (var zip = new ZipArchive(new MemoryStream(bytes)))
				Assert.Equal(200000, zip.GetEntry("pics/keys/k1.png").Length);
			Assert.Equal(1000, positions.Last());
			Assert.True(positions.Count > 1);
		}

		[Fact]
		public async Task SameArchiveVersionGetsNoArchive()
		{
			var archives = 0;
			client.NewArchive += (version, zip) => archives++;
			Assert.True(await ConnectWithPin(1234));
			// Sending the server's own version, 5, must not produce an archive. The LAA frame is
			// sent and waited for on the server before the count is checked.
			await client.SendCheckZipVersionAsync(5);
			Assert.Equal("PIN 1234", NextFrame());
			Assert.Equal("CAV 5", NextFrame());
			await client.SendLayoutArrived();
			Assert.Equal("LAA", NextFrame());
			Assert.Equal(0, archives);
		}

		[Fact]
		public async Task ServerLinesReachTheirEventsAndUnknownCodesAreSkipped()
		{
			var value = new TaskCompletionSource<ControlProperties>();
			var menu = new TaskCompletionSource<List<MenuItem>>();
			client.SetNewValue += v => value.TrySetResult(v);
			client.SetMenuItem += m => menu.TrySetResult(m);
			Assert.True(await ConnectWithPin(1234));
			// An unknown code comes first, and the SNV and SMI lines that follow must still raise
			// their events. Each line is a three-letter code, a space and a JSON payload.
			server.Send("XYZ {}");
			server.Send("SNV {\"IdLayout\":\"L1\",\"IdControl\":\"n1\",\"DoubleValue\":4.5}");
			server.Send("SMI [{\"Id\":\"10\",\"Label\":\"Stampa\"}]");
			var props = await Within(value.Task);
			Assert.Equal(("L1", "n1", 4.5), (props.IdLayout, props.IdControl, props.DoubleValue.Value));
			Assert.Equal("Stampa", (await Within(menu.Task))[0].Label);
		}

		[Fact]
		public async Task TapReachesTheServer()
		{
			Assert.True(await ConnectWithPin(1234));
			await client.SendTapOnImage(new ClickEventArgs("L1", "img", new Point(683, 384)));
			await client.SendTapOnMainButton(new MainButtonEventArgs(new MainButton("b2", "/pics/keys/k1.png", true)));
			Assert.Equal("PIN 1234", NextFrame());
			// The Point is serialised with double coordinates, so 683 travels as 683.0.
			Assert.Equal("TIM {\"IdLayout\":\"L1\",\"IdControl\":\"img\",\"TapCoordinate\":{\"X\":683.0,\"Y\":384.0}}", NextFrame());
			Assert.StartsWith("TMB {\"Sender\":{\"Id\":\"b2\"", NextFrame());
		}

		[Fact]
		public async Task ErrorWhenTheServerClosesButNotAfterDisconnect()
		{
			var errors = 0;
			var error = new TaskCompletionSource<bool>();
			client.Error += () => { errors++; error.TrySetResult(true); };
			Assert.True(await ConnectWithPin(1234));
			server.Stop();
			// Stopping the server raises Error. Sending afterwards and waiting 200 ms must not
			// raise it a second time.
			await Within(error.Task);
			await client.SendLayoutArrived();
			await Task.Delay(200);
			Assert.Equal(1, errors);

			// The second server uses PIN 1 and has no archive folder, and the client only connects
			// to it. Calling Disconnect before that server stops means its closing must not count
			// as an error.
			var other = new BrakeTesterServer(0, 1, null, 0);
			other.Start();
			await client.ConnectAsync("127.0.0.1", other.Port);
			client.Disconnect();
			other.Stop();
			await Task.Delay(300);
			Assert.Equal(1, errors);
		}

		[Fact]
		public async Task ProbingFindsTheServerOnThisMachineOnly()
		{
			// Probing uses the configured port and lists only a server that answers there, with
			// type Probing. Once the server stops, the result is empty. An unparsable address also
			// gives an empty list instead of an exception.
			var probing = new Client.Client(new Client.Configuration { Port = server.Port, ProbeTimeout = 1000 });
			var found = await probing.ProbingAsync("127.0.0.1");
			Assert.Equal(("127.0.0.1", server.Port, ServerType.Probing), (found.Single().IPAddress, found[0].Port, found[0].ServerType));
			server.Stop();
			Assert.Empty(await probing.ProbingAsync("127.0.0.1"));
			Assert.Empty(await probing.ProbingAsync("not an address"));
		}
	}
}
