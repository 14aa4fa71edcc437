/*
 * Host-side implementations of the app's platform services, run in the host process. SaveFile
 * keeps its files under a RendaVel folder in the user's local application data. GetPathImage maps
 * the app's slash-prefixed relative paths into that folder, SaveZipFile replaces the extracted
 * archive with a downloaded zip, and the log methods share one static lock so that writes from
 * several threads don't interleave. AppService signals the host through a shared static event, and
 * IPAddressManager reads the device address from the environment. OrientationHelper records a
 * requested orientation but derives the current one from Program's screen size.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Core.Consts;
using RendaVel.Interface;
using RendaVel.Services;

namespace RendaVel.Host
{
	/// <summary>
	/// File dell'app nella cartella dati locale (la stessa delle impostazioni): archivio immagini e log
	/// </summary>
	public class SaveFile : ISaveFile
	{
		private static readonly object _lock = new object();

		public event SaveZipProgressHandler SaveZipProgress;

		/// <summary>
		/// Recomputed on each access. SpecialFolderOption.Create makes the local application data
		/// folder if it is missing, but not the RendaVel subfolder, which SaveZipFile and
		/// CreateLogFile create themselves.
		/// </summary>
		private static string folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "RendaVel");

		private static string logFile => Path.Combine(folder, "RendaVel.log");

		/// <summary>
		/// Leading slashes are trimmed because Path.Combine would treat "/pics/k1.png" as rooted
		/// and drop the folder.
		/// </summary>
		public string GetPathImage(string relativePath) => Path.Combine(folder, relativePath.TrimStart('/'));

		public byte[] GetByteArray(string relativePath)
		{
			var path = GetPathImage(relativePath);
			// Returns null, not an exception, when the file isn't there.
			return File.Exists(path) ? File.ReadAllBytes(path) : null;
		}

		/// <summary>
		/// Salva lo zip ed estrae il suo contenuto in latestversionarchive, al posto del vecchio archivio
		/// </summary>
		public bool SaveZipFile(string filename, byte[] filebyte)
		{
			try
			{
				Directory.CreateDirectory(folder);
				var zipPath = GetPathImage(filename);
				File.WriteAllBytes(zipPath, filebyte);
				// Saving is reported as a single finished step, with the byte count given as both
				// the total and the progress.
				SaveZipProgress?.Invoke(filename, filebyte.Length, filebyte.Length);

				var archive = GetPathImage(Consts.LatestVersionArchive);
				// The old archive is deleted before extraction, so a failure further on leaves no
				// archive at all rather than a mix of versions.
				if (Directory.Exists(archive))
					Directory.Delete(archive, true);
				using (var zip = ZipFile.OpenRead(zipPath))
				{
					var extracted = 0;
					// The trailing separator makes the prefix check reject a sibling folder whose
					// name only starts with the archive's name.
					var root = Path.GetFullPath(archive) + Path.DirectorySeparatorChar;
					foreach (var entry in zip.Entries)
					{
						// The entry name is resolved to a full path, so a name such as "../x"
						// lands outside root and aborts the whole extraction.
						var target = Path.GetFullPath(Path.Combine(archive, entry.FullName));
						if (!target.StartsWith(root))
							throw new IOException("Voce fuori dalla cartella dell'archivio: " + entry.FullName);
						Directory.CreateDirectory(Path.GetDirectoryName(target));
						// Directory entries have an empty Name, so for them only the folder is
						// created.
						if (entry.Name.Length > 0)
							entry.ExtractToFile(target, true);
						// Progress counts every entry, directories included, against the total
						// number of entries.
						SaveZipProgress?.Invoke(entry.FullName, zip.Entries.Count, ++extracted);
					}
				}
				return true;
			}
			catch (Exception)
			{
				// Any failure, including a null filebyte or a malformed zip, is reported only as
				// false.
				return false;
			}
		}

		public void CreateLogFile()
		{
			lock (_lock)
			{
				Directory.CreateDirectory(folder);
				// Overwrites any previous log, so each call starts a fresh file with a timestamped
				// header line.
				File.WriteAllText(logFile, "RendaVel log " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine);
			}
		}

		public void InsertLog(string content)
		{
			lock (_lock)
			{
				// Lines are dropped until CreateLogFile has made the file.
				if (File.Exists(logFile))
					File.AppendAllText(logFile, content + Environment.NewLine);
			}
		}
	}

	public class AppService : IAppService
	{
		/// <summary>Set when the app asks to be closed: the host ends then.</summary>
		public static readonly ManualResetEventSlim Closed = new ManualResetEventSlim();

		public void Close() => Closed.Set();

		/// <summary>
		/// Keeps only the first three parts of the version of App's assembly, e.g. "1.2.3" for
		/// 1.2.3.4.
		/// </summary>
		public string Version => typeof(App).Assembly.GetName().Version.ToString(3);
	}

	/// <summary>
	/// Indirizzo del dispositivo: RENDAVEL_DEVICE_ADDRESS, altrimenti 127.0.0.1 (il probing scandisce questa macchina)
	/// </summary>
	public class IPAddressManager : IIPAddressManager
	{
		public string GetIPAddress() => Environment.GetEnvironmentVariable("RENDAVEL_DEVICE_ADDRESS") ?? "127.0.0.1";
	}

	public class Localize : ILocalize
	{
		public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture;
	}

	public class OrientationHelper : IOrientationHelper
	{
		public DeviceOrientations Requested { get; private set; } = DeviceOrientations.Undefined;

		public void ForceLandscape() => Requested = DeviceOrientations.Landscape;

		public void FreeOrientation() => Requested = DeviceOrientations.Undefined;

		/// <summary>
		/// The scale factor is fixed at 1.
		/// </summary>
		public double getDisplayCoef() => 1;

		/// <summary>
		/// Derived from the screen size, not from Requested; a square screen counts as portrait.
		/// </summary>
		public DeviceOrientations GetOrientation() => Program.ScreenWidth > Program.ScreenHeight ? DeviceOrientations.Landscape : DeviceOrientations.Portrait;
	}
}
