using System.IO;
using Microsoft.Win32;
using System;

namespace PointMap.Deployment
{
    public static class ClickOnceHelper
    {
        public static void AddToStartupRegistry(string publisherName, string productName)
        {
            // OpenSubKey returns null if the Run key is missing; the calls below would then throw.
            RegistryKey startupRegKey = Registry.CurrentUser.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);

            // use publisher name & product name for startup entry name
            string applicationShortcutPath = Path.Combine(
             Environment.GetFolderPath(Environment.SpecialFolder.Programs),
             publisherName);
            // For example, publisher P and product Q give <Programs>\P\Q.appref-ms.
            applicationShortcutPath = Path.Combine(applicationShortcutPath, productName) + ".appref-ms";

            // Passing false suppresses the exception when the value is absent.
            startupRegKey.DeleteValue(productName, false);

            startupRegKey.SetValue(productName, applicationShortcutPath);
        }

        public static void RemoveFromStartupRegistry(string productName)
        {
            RegistryKey startupRegKey = Registry.CurrentUser.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);

            startupRegKey.DeleteValue(productName, false);
        }

        public static bool IsInStartupRegistry(string productName)
        {
            // Registry paths ignore case, so this is the same Run key, opened read-only.
            RegistryKey startupRegKey = Registry.CurrentUser.OpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Run", false);
            // Any stored data counts as present.
            return (startupRegKey.GetValue(productName, null) != null);
        }
    }
}
