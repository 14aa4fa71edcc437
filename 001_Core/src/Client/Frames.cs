/*
 * Marks where each message ends on a byte stream. WriteAsync builds the header and body in one
 * buffer and writes it in one call. ReadAsync reads the fixed header, then exactly the number of
 * body bytes it announces.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Client
{
	/// <summary>
	/// Formato dei messaggi Server-Client: 3 caratteri ASCII del codice, lunghezza (4 byte little-endian), JSON UTF-8
	/// </summary>
	public static class Frames
	{
		public static async Task WriteAsync(Stream stream, string code, string json)
		{
			var payload = Encoding.UTF8.GetBytes(json ?? string.Empty);
			var frame = new byte[7 + payload.Length];
			Encoding.ASCII.GetBytes(code, 0, 3, frame, 0);
			// TryWriteBytes uses the machine's byte order, and reversing on big-endian hosts keeps
			// the length little-endian, so 300 is sent as 2C 01 00 00.
			BitConverter.TryWriteBytes(new Span<byte>(frame, 3, 4), payload.Length);
			if (!BitConverter.IsLittleEndian)
				Array.Reverse(frame, 3, 4);
			payload.CopyTo(frame, 7);
			await stream.WriteAsync(frame, 0, frame.Length);
			await stream.FlushAsync();
		}

		/// <summary>Legge un messaggio; progress riceve codice, totale e byte letti finora. EndOfStreamException a connessione chiusa.</summary>
		public static async Task<(string Code, string Json)> ReadAsync(Stream stream, Action<string, long, long> progress = null)
		{
			var header = new byte[7];
			await stream.ReadExactlyAsync(header, 0, 7);
			var code = Encoding.ASCII.GetString(header, 0, 3);
			if (!BitConverter.IsLittleEndian)
				Array.Reverse(header, 3, 4);
			var payload = new byte[BitConverter.ToInt32(header, 3)];
			var position = 0;
			while (position < payload.Length)
			{
				// Chunks are at most 64 KiB, so a 150000-byte body takes at least three reads, and
				// progress ends with (code, 150000, 150000).
				var read = await stream.ReadAsync(payload, position, Math.Min(65536, payload.Length - position));
				if (read == 0)
					throw new EndOfStreamException();
				position += read;
				progress?.Invoke(code, payload.Length, position);
			}
			return (code, Encoding.UTF8.GetString(payload));
		}
	}
}
