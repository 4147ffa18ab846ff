using System.Collections.Generic;
using System.IO;
using System.Net;

namespace edicenter
{
    /// <summary>
    /// Lists the files of one folder on the FTP server.
    /// </summary>
    public class FTPClient
    {
        string url;
        string user;
        string password;

        public FTPClient(string url, string user, string password)
        {
            this.url = url;
            this.user = user;
            this.password = password;
        }

        /// <summary>
        /// The names of the entries in the folder; a folder that is not there throws.
        /// </summary>
        public List<string> DirectoryListing()
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
            request.Method = WebRequestMethods.Ftp.ListDirectory;
            request.Credentials = new NetworkCredential(user, password);
            List<string> names = new List<string>();
            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    if (line.Trim() != "")
                        names.Add(Path.GetFileName(line.Trim()));
            }
            return names;
        }
    }
}
