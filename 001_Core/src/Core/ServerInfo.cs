/*
 * Stores the connection details for one server: address, port, saved PIN, optional numeric
 * password, description, zip base path and server kind.
 */
namespace Core
{
	public class ServerInfo
	{
		private ServerType _serverType;

		public string IPAddress { get; set; }
		public string SavedPin { get; set; }
		public int Port { get; set; }
		public int? Password { get; set; }
		
		private string _description { get; set; }
		public string Description { get { return _description; } set { _description = value; } }

		public string BasePathZip { get; set; }

		public ServerType ServerType
		{
			get
			{
				return _serverType;
			}

			set
			{
				_serverType = value;
			}
		}
	
		private string _imageServer=string.Empty;
		/// <summary>
		/// Derived only from ServerType: Probing gives "serverProbing", and every other kind,
		/// Manual included, gives "serverAdd".
		/// </summary>
		public string ImageServer
		{
			get
			{
				if (_serverType == ServerType.Probing)
				{
					return "serverProbing";
				}
				else
				{
					return "serverAdd";
				}
			}	
		}
	}
}
