using Welletec.Pilot.Common.Utils;

namespace Welletec.Pilot.Client.Images
{
	/// <summary>
	/// Icons for virtual objects in client app
	/// </summary>
	public static class ClientIcons
	{
		#region Virtual folders
		private static byte[] _smartFolderIcon;
		/// <summary>
		/// Loaded once and then cached; a race between threads at worst loads it twice.
		/// </summary>
		public static byte[] SmartFolderIcon => _smartFolderIcon ?? (_smartFolderIcon = IconsLoader.LoadIcon(typeof(ClientIcons).Assembly, "Welletec.Pilot.Client.Images.smart_folder.svg"));
		#endregion
	}
}
