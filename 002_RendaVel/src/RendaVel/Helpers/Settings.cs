/*
 * Keeps string settings as a flat JSON dictionary in one file. Every read loads the whole file
 * again, and every write loads it, changes it and rewrites it, all under one lock, so no value is
 * cached between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace RendaVel.Helpers
{
	/// <summary>
	/// Impostazioni dell'app: un file JSON nella cartella dati locale, che resta dopo il riavvio
	/// </summary>
	public static class Settings
	{
		private static readonly object _lock = new object();

		private static string filePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "RendaVel", "Settings.json");

		private static Dictionary<string, string> load()
		{
			return File.Exists(filePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(filePath)) : new Dictionary<string, string>();
		}

		/// <summary>
		/// Load, change and save happen under one lock, so two setters in this process cannot
		/// overwrite each other's keys.
		/// </summary>
		private static void update(Action<Dictionary<string, string>> change)
		{
			lock (_lock)
			{
				var values = load();
				change(values);
				Directory.CreateDirectory(Path.GetDirectoryName(filePath));
				File.WriteAllText(filePath, JsonConvert.SerializeObject(values));
			}
		}

		public static bool Contains(string key)
		{
			lock (_lock)
				return load().ContainsKey(key);
		}

		public static string GetString(string key, string defaultValue)
		{
			lock (_lock)
				return load().TryGetValue(key, out var value) ? value : defaultValue;
		}

		public static void SetString(string key, string value) => update(values => values[key] = value);

		public static int GetInt(string key, int defaultValue)
		{
			// A missing key or text that is not an integer gives defaultValue: "-5" gives -5, and
			// "abc" gives defaultValue.
			return int.TryParse(GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value) => SetString(key, value.ToString(CultureInfo.InvariantCulture));

		public static void Remove(string key) => update(values => values.Remove(key));
	}
}
