using System;
using Newtonsoft.Json;
using RendaVel.Interface;
using Xamarin.Forms;

namespace RendaVel.Helpers
{
	/// <summary>
	/// Scrive nel log dell'app (creato da App con CreateLogFile) una riga con data e ora
	/// </summary>
	public static class Logger
	{
		public static void WriteLine(string message)
		{
			DependencyService.Get<ISaveFile>()?.InsertLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
		}

		public static void WriteLine(string message, object value)
		{
			WriteLine(message + JsonConvert.SerializeObject(value, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
		}
	}
}
