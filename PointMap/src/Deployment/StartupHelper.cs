using Microsoft.Win32;

namespace PointMap.Deployment
{
	public class StartupHelper
	{
		public static void Add(bool allUsers, string name, string path)
		{
			// Opening LocalMachine for writing needs administrative rights and affects every user.
			var regKey = !allUsers ? Registry.CurrentUser : Registry.LocalMachine;
			var subKey = regKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
			subKey.SetValue(name, path);
		}

		public static void Remove(bool allUsers, string name)
		{
			var regKey = !allUsers ? Registry.CurrentUser : Registry.LocalMachine;
			var subKey = regKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
			// Passing false suppresses the exception when the value is absent.
			subKey.DeleteValue(name, false);
		}

		public static bool Exists(bool allUsers, string name)
		{
			var regKey = !allUsers ? Registry.CurrentUser : Registry.LocalMachine;
			// Opened read-only, so checking needs no write access.
			var subKey = regKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
			return subKey.GetValue(name, null) != null;
		}
	}
}
