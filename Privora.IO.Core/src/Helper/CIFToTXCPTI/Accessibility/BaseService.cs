/*
 * Static helpers used by the accessibility service: download a URL to a file, create a folder if
 * it is absent, probe a URL by fetching its body, and move a file into a folder by copying it and
 * then deleting the source.
 */
using System;
using System.IO;
using System.Net;

namespace Privora.IO.Core.Helper.CIFToTXCPTI.Accessibility
{
    public class BaseService
    {
        public static void DownloadFile(string downloadUrl, string downloadPath)
        {
            // WebClient overwrites any file already at the path, and its errors propagate to the
            // caller.
            var webClient = new WebClient();
            webClient.DownloadFile(downloadUrl, downloadPath);
        }

        public static void CheckandCreateDirectory(string directoryname)
        {
            if (!Directory.Exists(directoryname))
            {
                Directory.CreateDirectory(directoryname);
            }
        }

        public static bool CheckUrl(string url)
        {
            // Any exception, such as a network or HTTP error, becomes false, and so does an empty
            // body.
            try
            {
                var client = new WebClient();
                var responseBody = client.DownloadString(url);
                return !string.IsNullOrEmpty(responseBody);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool CopyToLastWeekFolder(string sourcefile, string destinationpath)
        {
            try
            {
                // The existing file is removed first. Any failure in the delete or the copy
                // returns false instead of throwing.
                if (File.Exists(destinationpath))
                {
                    File.Delete(destinationpath);
                }

                File.Copy(sourcefile, destinationpath, true);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool CheckifValidFileandCopy(string filepath, string lastweekfolderpath)
        {
            if (!File.Exists(filepath))
            {
                return false;
            }

            CheckandCreateDirectory(lastweekfolderpath);

            var filename = Path.GetFileName(filepath);
            if (string.IsNullOrEmpty(filename))
            {
                return true;
            }

            if (!CopyToLastWeekFolder(filepath, Path.Combine(lastweekfolderpath, filename)))
            {
                return false;
            }

            // The source is removed only after the copy has succeeded, so a failed copy leaves it
            // in place.
            File.Delete(filepath);
            return true;
        }
    }
}
