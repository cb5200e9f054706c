namespace JsonModel
{
    using System.Collections.Generic;
    using System.IO;
    using System.Net;

    /// <summary>
    /// FTP client over FtpWebRequest: host is the server's URL ("ftp://host/"), paths are relative
    /// to it.
    /// </summary>
    public class ftp
    {
        private readonly string host;
        private readonly string user;
        private readonly string pass;

        public ftp(string host, string user, string pass)
        {
            this.host = host.EndsWith("/") ? host : host + "/";
            this.user = user;
            this.pass = pass;
        }

        private FtpWebRequest Request(string path, string method)
        {
            var request = (FtpWebRequest)WebRequest.Create(host + path.TrimStart('/'));
            request.Credentials = new NetworkCredential(user, pass);
            request.Method = method;
            request.UseBinary = true;
            request.UsePassive = true;
            request.KeepAlive = false;
            return request;
        }

        /// <summary>
        /// The names in a directory, then an empty entry (ImageManager.sendImage reads the names of a
        /// listing longer than one entry).
        /// </summary>
        public string[] directoryListSimple(string directory)
        {
            var names = new List<string>();
            using (var response = (FtpWebResponse)Request(directory, WebRequestMethods.Ftp.ListDirectory).GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length > 0)
                        names.Add(line.TrimEnd('/'));
                }
            }
            names.Add("");
            return names.ToArray();
        }

        public void createDirectory(string newDirectory)
        {
            using (Request(newDirectory, WebRequestMethods.Ftp.MakeDirectory).GetResponse())
            {
            }
        }

        /// <summary>
        /// Sends a local file to remoteFile.
        /// </summary>
        public void upload(string remoteFile, string localFile)
        {
            var request = Request(remoteFile, WebRequestMethods.Ftp.UploadFile);
            using (Stream stream = request.GetRequestStream())
            using (FileStream file = File.OpenRead(localFile))
            {
                file.CopyTo(stream);
            }
            using (request.GetResponse())
            {
            }
        }
    }
}
