/*
 * Platform file services: image paths, reading bytes, saving zip data with progress events that
 * report file, total and position, and writing to a log file.
 */
namespace RendaVel.Interface
{
	public interface ISaveFile
	{
		event SaveZipProgressHandler SaveZipProgress;
		string GetPathImage (string relativePath);
		byte[] GetByteArray(string relativePath);
		bool SaveZipFile (string filename, byte[] filebyte);
		void CreateLogFile ();
		void InsertLog (string content);
	}

	public delegate void SaveZipProgressHandler(string file, long total, long position);
}
