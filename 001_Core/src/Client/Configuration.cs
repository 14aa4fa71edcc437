using Core.Consts;

namespace Client
{
	/// <summary>
	/// Quello che serve a ogni Client per aprire le connessioni
	/// </summary>
	public class Configuration
	{
		public static Configuration Container { get; private set; }

		/// <summary>Porta provata dal probing</summary>
		public int Port { get; set; }

		/// <summary>Timeout (ms) della connessione al server</summary>
		public int ConnectTimeout { get; set; }

		/// <summary>Timeout (ms) di ogni indirizzo provato dal probing</summary>
		public int ProbeTimeout { get; set; }

		public static void Initialize()
		{
			Container = new Configuration { Port = Consts.DefaultPort, ConnectTimeout = 5000, ProbeTimeout = 1000 };
		}
	}
}
