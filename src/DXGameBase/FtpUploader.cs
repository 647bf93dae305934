using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Threading;

namespace DXGameBase
{
    /// <summary>
    /// Uploads a single file on a background thread. Every failure is swallowed, so the caller is
    /// never told whether the upload succeeded.
    /// </summary>
    public class FtpUploader
    {
        private string m_fileName;
        private string m_path;
        private string m_serverPortPath;
        private string m_user;
        private string m_password;

        /// <summary>
        /// Started threads are kept here, but nothing in this class ever joins or removes them.
        /// </summary>
        List<Thread> threads = new List<Thread>();

	    private void UploadIgnoringErrors()
        {
		    try
		    {
			    UploadOnAThread(m_path, m_fileName, m_serverPortPath, m_user, m_password);
		    }
		    catch {}
        }

	    /// <summary>
	    /// The thread runs on a copy of the m_ fields taken here, so a second Upload call made
	    /// before it starts cannot change what it sends.
	    /// </summary>
	    private void Run()
	    {
            Thread t1 = new Thread(new ThreadStart(((FtpUploader)MemberwiseClone()).UploadIgnoringErrors));

		    t1.Start();
		    threads.Add(t1);
	    }

	    internal void Upload (string _path, string _fileName, string _serverPortPath, string _user, string _password)
        {
		    m_fileName = _fileName;
		    m_path = _path;
            m_serverPortPath = _serverPortPath;
		    m_user = _user;
		    m_password = _password;
		    Run();
        }

        /// <summary>
        /// Runs synchronously and throws on any network or file error; only UploadIgnoringErrors
        /// catches these.
        /// </summary>
        internal static void UploadOnAThread (string _path, string _fileName, string _serverPortPath, string _user, string _password)
        {
            // Get the object used to communicate with the server.
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(_serverPortPath);
            request.Method = WebRequestMethods.Ftp.UploadFile;

            // Binary mode stops the server from altering the file's bytes, and passive mode means
            // the client opens the data connection.
            request.UseBinary = true;
            request.UsePassive = true;

            request.Credentials = new NetworkCredential(_user, _password);

            // Copy the contents of the file to the request stream.
            byte[] fileContents = File.ReadAllBytes(_path + _fileName);
            // The whole file is read into memory first, so the content length is known before the
            // request stream is opened.
            request.ContentLength = fileContents.Length;

            using (Stream requestStream = request.GetRequestStream())
                requestStream.Write(fileContents, 0, fileContents.Length);

            // Getting the response is the step that completes the transfer and reports the server
            // status. Errors reported by the server surface here as exceptions.
            FtpWebResponse response = (FtpWebResponse)request.GetResponse();

            Console.WriteLine ("Upload File Complete, status {0}", response.StatusDescription);

            response.Close();
        }
    }
}
