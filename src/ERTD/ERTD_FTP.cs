using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Net.Cache;
using System.Runtime.Serialization;

namespace Privifen.V7000.ERTD
{
    [Serializable]
    public class ERTD_FTP : ERTD_File, ISerializable
    {
        #region Private Variables

        /// <summary>
        /// The upload queued last. Each new upload runs after it, so uploads reach the server in
        /// the order they were written and an older one cannot overwrite a newer one. Writes are
        /// queued under ERTD_File's write lock.
        /// </summary>
        [NonSerialized]
        private Task uploads = Task.CompletedTask;

        #endregion

        #region Public Properties

        /// <summary>
        /// Login name sent with every upload and download; it also takes part in Equals and is
        /// written out on serialization.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Serialized and compared as plain text, just like Username.
        /// </summary>
        public string Password { get; set; }

        #endregion

        #region Constructors

        public ERTD_FTP()
            : base()
        { }

        public ERTD_FTP(Uri path)
            : base(path)
        { }

        #endregion

        #region Public Methods

        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns as soon as the upload is queued, so a failure shows up only through OnError and
        /// OnThreadPoolException on a pool thread, never as an exception to the caller.
        /// </summary>
        protected override void WriteBytes(byte[] ertdBuffer)
        {
            OnTxActivity();
            // Creates the FTP connection and writes a sign message when requested, but does
            //  not originally do a write.  When writing, the port state is always open
            //  because it is using TCP through the *http, thus the ERTD server must be
            //  open during this time to enable HTTP access.

            // Destination file format: ftp://ftp.yourdomain.tld/path/to/file/filename.*

            uploads = uploads.ContinueWith((previous) =>
            {
                try
                {
                    // Using WebClient requires .Net Framework 2.0
                    using (WebClient FtpWebClient = new WebClient())
                    {
                        #region NETWORK-508 HTTPRequestCache related changes

                        // Set the Credential Cache on the WebClient object based on default application cache credentials.
                        FtpWebClient.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);

                        // DefaultWebProxy is shared by the whole process, so setting its
                        // credentials here also changes them for every other request that uses it.
                        IWebProxy proxy = WebRequest.DefaultWebProxy;

                        proxy.Credentials = CredentialCache.DefaultNetworkCredentials;

                        FtpWebClient.Proxy = proxy;

                        // Username and Password are read when the work item runs, not when it is
                        // queued, so a change made in between applies to that upload.
                        FtpWebClient.Credentials = new NetworkCredential(this.Username, this.Password);

                        FtpWebClient.UploadData(this.FilePath, ertdBuffer);

                        #endregion

                    }

                    // Raised only after UploadData has returned without throwing, so subscribers
                    // see only data the server accepted.
                    OnTxData(ertdBuffer);
                }
                catch (ArgumentNullException err)
                {
                    string strExceptionMessage = BuildAndLogExceptionString(err, String.Format("Failed to write file to FTP ({0})", this.FilePath.ToString()));
                    OnError(strExceptionMessage);
                    OnThreadPoolException(err, strExceptionMessage);
                }
                catch (WebException err)
                {
                    string strExceptionMessage = BuildAndLogExceptionString(err, String.Format("Failed to write file to FTP ({0})", this.FilePath.ToString()));
                    OnError(strExceptionMessage);
                    OnThreadPoolException(err, strExceptionMessage);
                }
                catch (Exception err)
                {
                    string strExceptionMessage = BuildAndLogExceptionString(err, String.Format("Failed to write file to FTP ({0})", this.FilePath.ToString()));
                    OnError(strExceptionMessage);
                    // Unlike the two typed handlers, this passes no message, so the pool-exception
                    // handler receives only the exception.
                    OnThreadPoolException(err);
                }
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Same flow as WriteBytes, but the text is sent through TextEncoding with the bom prefix
        /// placed first.
        /// </summary>
        protected override void WriteText(string text)
        {
            OnTxActivity();
            // Creates the FTP connection and writes a sign message when requested, but does
            //  not originally do a write.  When writing, the port state is always open
            //  because it is using TCP through the *http, thus the ERTD server must be
            //  open during this time to enable HTTP access.

            // Destination file format: ftp://ftp.yourdomain.tld/path/to/file/filename.*

            uploads = uploads.ContinueWith((previous) =>
            {
                try
                {
                    // Using WebClient requires .Net Framework 2.0
                    using (WebClient FtpWebClient = new WebClient())
                    {
                        #region NETWORK-508 HTTPRequestCache related changes

                        // Set the Credential Cache on the WebClient object based on default application cache credentials.
                        FtpWebClient.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);

                        IWebProxy proxy = WebRequest.DefaultWebProxy;

                        proxy.Credentials = CredentialCache.DefaultNetworkCredentials;

                        FtpWebClient.Proxy = proxy;

                        FtpWebClient.Credentials = new NetworkCredential(this.Username, this.Password);
                        // UploadString encodes with this Encoding, so setting it before the upload
                        // decides which bytes reach the server.
                        FtpWebClient.Encoding = this.TextEncoding;
                        FtpWebClient.UploadString(this.FilePath, this.bom + text);

                        #endregion
                    }

                    // Encodes bom plus text again so the reported bytes follow the same encoding
                    // as the upload; it raises nothing if the upload threw.
                    OnTxData(this.TextEncoding.GetBytes(this.bom + text));
                }
                catch (ArgumentNullException err)
                {
                    string strExceptionMessage = BuildAndLogExceptionString(err, String.Format("Failed to write file to FTP ({0})", this.FilePath.ToString()));
                    OnError(strExceptionMessage);
                    OnThreadPoolException(err, strExceptionMessage);
                }
                catch (WebException err)
                {
                    string strExceptionMessage = BuildAndLogExceptionString(err, String.Format("Failed to write file to FTP ({0})", this.FilePath.ToString()));
                    OnError(strExceptionMessage);
                    OnThreadPoolException(err, strExceptionMessage);
                }
                catch (Exception err)
                {
                    string strExceptionMessage = BuildAndLogExceptionString(err, String.Format("Failed to write file to FTP ({0})", this.FilePath.ToString()));
                    OnError(strExceptionMessage);
                    OnThreadPoolException(err);
                }
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Runs on the caller's thread and rethrows after logging, so the caller must handle a
        /// failed download.
        /// </summary>
        protected override void ReadFile()
        {
            try
            {
                #region NETWORK-508 HTTPRequestCache related changes

                // Set the Credential Cache on the WebClient object based on default application cache credentials.
                byte[] bBuffer = ReadWebClientFileAsBytes();

                // Passes the whole buffer from offset 0; an empty remote file arrives here as a
                // zero-length buffer.
                QueueReceiveErtd(bBuffer, 0, bBuffer.Length, this.FilePath.AbsolutePath.ToString());
                #endregion
            }
            catch (WebException err)
            {
                string strExceptionMessage = BuildAndLogExceptionString(err, String.Format("Failed to read file from FTP"));
                OnError(strExceptionMessage);
                throw;
            }
            catch (Exception err)
            {
                string strExceptionMessage = BuildAndLogExceptionString(err, String.Format("Failed to read file"));
                OnError(strExceptionMessage);
                throw;
            }
        }

        /// <summary>
        /// Always true, so a bad URI or bad login is found only when a transfer is tried.
        /// </summary>
        protected override bool ValidatePath()
        {
            return true;
        }

        /// <summary>
        /// Downloads the file right away, so it needs network access and valid credentials, and it
        /// throws on failure.
        /// </summary>
        public override byte[] TestConfiguredFilePath()
        {
            return this.ReadWebClientFileAsBytes();
        }

        /// <summary>
        /// Compares only direction and FilePath, so two endpoints with different logins still count
        /// as the same endpoint.
        /// </summary>
        public override bool EndpointEquals(ERTD_Base ertd)
        {
            ERTD_FTP ftp = ertd as ERTD_FTP;

            if (ftp == null)
                return false;

            if (this.ReadingFile != ftp.ReadingFile)
                return false;

            if (this.FilePath != ftp.FilePath)
                return false;

            return true;
        }

        #endregion

        /// <summary>
        /// Username and Password are compared here, on top of whatever the base class compares.
        /// </summary>
        public override bool Equals(object obj)
        {
            ERTD_FTP ertd = obj as ERTD_FTP;

            if (ertd == null)
				return false;

            if (this.Password != ertd.Password)
                return false;

            if (this.Username != ertd.Username)
                return false;

            // Check base class.

            return base.Equals(obj);
        }

        /// <summary>
        /// Leaves out Username and Password, which Equals compares; objects that differ only in
        /// login still share a hash, and that is allowed.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.FilePath == null ? 0 : this.FilePath.GetHashCode()) ^
                Convert.ToInt32(this.ReadingFile) ^
                this.RefreshRate ^
                this.Separator ^
                this.LineLength ^
                this.TabSize ^
                Convert.ToInt32(this.TextMode) ^
                this.TextEncoding.GetHashCode();
        }
        
        #region Private Methods

        /// <summary>
        /// Builds a fresh client on each call with caching off, so every read goes to the server.
        /// </summary>
        private byte[] ReadWebClientFileAsBytes()
        {
            // Using WebClient requires .Net Framework 2.0
            byte[] bBuffer;
            using (WebClient FtpWebClient = new WebClient())
            {

                #region NETWORK-508 HTTPRequestCache related changes

                // Set the Credential Cache on the WebClient object based on default application cache credentials.
                FtpWebClient.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);

                IWebProxy proxy = WebRequest.DefaultWebProxy;

                proxy.Credentials = CredentialCache.DefaultNetworkCredentials;

                FtpWebClient.Proxy = proxy;

                FtpWebClient.Credentials = new NetworkCredential(this.Username, this.Password);

                FtpWebClient.Encoding = this.TextEncoding;

                // Destination file format: ftp://ftp.yourdomain.tld/path/to/file/filename.*
                bBuffer = FtpWebClient.DownloadData(this.FilePath);

                #endregion
            }
            
            return bBuffer;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// The entry names must match those written in GetObjectData, or deserialization throws.
        /// </summary>
        protected ERTD_FTP(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reset the property value using the GetValue method.
            if (info == null)
                throw new System.ArgumentNullException("info");

            this.Username = (string)info.GetValue("Username", typeof(string));
            this.Password = (string)info.GetValue("Password", typeof(string));
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand,
            SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            base.GetObjectData(info, context);

            // Use the AddValue method to specify serialized values.
            info.AddValue("Username", this.Username);
            // The password is stored in the serialized stream as it stands.
            info.AddValue("Password", this.Password);
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand,
           Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // The explicit interface member hands off to the virtual override so subclasses keep
            // their own data.
            this.GetObjectData(info, context);
        }

        #endregion
    }
}
