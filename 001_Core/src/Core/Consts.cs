/*
 * Collects shared constants: local message keys, the default server port and archive file name,
 * short codes exchanged between server and client, image folder paths, display size and an
 * advanced settings key.
 */
namespace Core.Consts
{
	public static class Consts
	{
		//Costanti locali
		public const string ServerInfoList = "ServerInfoList";
		public const string NewServerAdded = "NewServerAdded";
		public const string ServerRemove = "ServerRemove";
		public const string Refresh = "Refresh";

		//Costanti per comunicazione Server-Client
		public const int DefaultPort = 26262;
		public const string ArchiveZipFileName = "archivioImmagini.zip";
		public const string PINValidationRequest = "PIN";
		public const string CheckArchiveVersion = "CAV";
		public const string TapOnImage="TIM";
		public const string TapOnMainButton = "TMB";
		public const string TapOnMenuItem = "TMI";
		public const string ResponseUserInput = "RUI";
		public const string TapOnControl = "TOC";
		public const string CheckControl = "CHK";

		/// <summary>
		/// These codes run in the direction opposite to the tap and validation codes above.
		/// </summary>
		public const string NewArchiveArrived = "NAA";
		public const string MainButtonArrived = "MBA";
		public const string MenuItemArrived = "MIA";
		public const string LayoutArrived = "LAA";
		public const string SetLayout = "SLA";
		public const string SetMainButton = "SMB";
		public const string SetMenuItem = "SMI";
		/// <summary>
		/// Holds the same "RUI" code as ResponseUserInput.
		/// </summary>
		public const string RequestUserInput = "RUI";
		public const string SetNewValue = "SNV";
		public const string WrongPIN = "PER";
		public const string NewArchive = "NAR";
		public const string ValidationOK = "VOK";
		public const string CheckControlOK = "COK";


		//path immmagini
		public const string PathElements = "/pics/elements/";
		public const string PathFrames = "/pics/frames/";
		public const string PathKeys = "/pics/keys/";
		public const string PathNumbers = "/pics/numbers/";
		public const string PathSquares = "/pics/squares/";
		public const string PathVMeter = "/pics/vmeter/";

		//dimensioni display
		public const double Width = 1366;
		public const double Height = 768;

		//avanzate:
		public const string LatestVersionArchive = "latestversionarchive";
	}
}
