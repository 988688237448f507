/*
 * Base class for iPrint HTTP exchanges that wraps one HttpWebRequest and retries it after
 * authentication challenges, protocol upgrades and redirects. The constructor copies login
 * credentials and a progress callback from the optional context, settles the HttpSecurity object
 * shared with the caller, and calls Connect to build the request. DoHttpGet and DoHttpPost each
 * ask the Authenticator for credentials, send, and read the status through HTTPReadResponseHeader.
 * On a non-success status, TryAuthOrSecure may change the security settings or the target, and
 * ReConnect then builds a fresh request. Every outcome is recorded in LastStatus, whose Result the
 * send methods return.
 */
using iPrint.Common.Logging;
using iPrint.Common.Net.Security;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace iPrint.Common.Net.Http
{
    public abstract class iPrintHttpRequest
    {
        #region fields
        protected IppUri reqUri;
        protected HttpWebRequest httpWebRequest;
        protected WebProxy proxyObject;
        /// <summary>
        /// Caps how many 301 responses are followed. RedirectedCount is only ever incremented, so
        /// all sends made through one object share these five.
        /// </summary>
        private const int REDIRECT_COUNT_MAX = 5;
        /// <summary>
        /// Location header of the latest 301, filled by HTTPReadResponseHeader and read by
        /// TryAuthOrSecure.
        /// </summary>
        private string RedirectedUri;
        private int RedirectedCount;
        /// <summary>
        /// The same object as the caller's HttpSecurity when one is passed, so SSL, challenge-type
        /// and realm changes made here are visible to the caller.
        /// </summary>
        protected HttpSecurity security = null;
        protected HttpWebResponse httpWebResponse;
        private Action<int> ProgressCallback;

        #endregion

        protected abstract string GetContentType();

        protected virtual String RequestUserAgent
        {
            get { return "Novell iPrint Client - v06"; }
        }

        protected bool ProxyEnabled { get; set;  }

        /// <summary>
        /// Holds the current credential. Both send methods ask it to fill in security before every
        /// attempt.
        /// </summary>
        protected Authenticator authenticator = new Authenticator();

        /// <summary>
        /// Shared result of the latest step; the send methods overwrite it and then return its
        /// Result.
        /// </summary>
        internal iReturnStatus LastStatus = new iReturnStatus();

        /// <summary>
        /// Context is optional; without it, no credential or progress callback is set up.
        /// </summary>
        public iPrintHttpRequest(iPrintContext context, IppUri ippUri, ref HttpSecurity httpSecurity)
        {
            try
            {
                //context may be null, so any data retrieved from the context should
                //always be called after confirming context is null or not.
                if (context != null)
                {
                    UserProfile userProfile = context.GetUserProfile();
                    if(context.Authenticated && userProfile != null)
                    {
                        AddLoginCredential(userProfile.UserName, userProfile.Password, userProfile.AccessToken);
                    }

                    if(context.progressCallBack != null)
                    {
                        ProgressCallback = context.progressCallBack;
                    }
                 }

                reqUri = ippUri;
                // Because httpSecurity is passed by ref, a null argument is replaced in the
                // caller's variable with the object created here.
                if (httpSecurity == null)
                {
                    security = new HttpSecurity();
                    if (reqUri.Secure)
                    {
                        security.WireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL;
                    }

                    httpSecurity = security;
                }
                else
                {
                    security = httpSecurity;
                }

                // Process-wide setting: every later ServicePointManager-based connection, not only
                // this request, is limited to TLS 1.1 or 1.2.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                Connect();
            }
            catch (Exception ex)
            {
                Logger.Error("iPrintHttpRequest(): Exception while creating RequestObject. " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Builds a new HttpWebRequest from the current reqUri. An HttpWebRequest can be sent only
        /// once, so this must run again before any retry and after reqUri or its Secure flag
        /// changes.
        /// </summary>
        private void Connect()
        {
            // Marks the URI secure before HttpUri is read, so an upgrade chosen by UpgradeRequest
            // takes effect in the new request.
            if (security.WireProtocolType == HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL)
            {
                reqUri.Secure = true;
            }

            httpWebRequest = WebRequest.CreateHttp(reqUri.HttpUri);

            // The proxy comes from global configuration and applies to every request this class
            // builds.
            if (Globals.config.UseProxy)
            {
                ProxyEnabled = true;
                proxyObject = new WebProxy(Globals.config.ProxyUrl);
                httpWebRequest.Proxy = proxyObject;
            }

            httpWebRequest.ContentType = GetContentType();
            httpWebRequest.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
            // Clears the previous response, so the status checks that follow see only this
            // request's reply.
            httpWebResponse = null;
        }

        /// <summary>
        /// Closes the previous response to release its connection before the request is replaced.
        /// </summary>
        private void ReConnect()
        {
            if (httpWebResponse != null)
            {
                httpWebResponse.Close();
            }
            Connect();
        }

        /// <summary>
        /// Switches to SSL and, if no challenge type is set yet, to Basic. Nothing is sent until
        /// Connect rebuilds the request.
        /// </summary>
        private void UpgradeRequest()
        {
            security.WireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL;
            if (security.AuthChallengeType == HTTPAuthChallengeEnum.AUTH_CHALLENGE_NONE)
            {
                security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;
            }

            reqUri.Secure = true;
        }

        /// <summary>
        /// Replaces any earlier credential. TryAuthOrSecure checks for a credential with the
        /// LoginRequest source to decide whether a 401 may be retried.
        /// </summary>
        internal void AddLoginCredential(string username, string password, string accessToken = null)
        {
            Credential credential = new Credential();
            credential.UserName = username;
            credential.PassWord = password;
            credential.Source = CredentialSource.LoginRequest;
            credential.AccessToken = accessToken;
            authenticator.currentCredential = credential;
        }

        #region Http Request Helper Methods

        /// <summary>
        /// Each pass of the loop sends one GET. Only the continue after a successful
        /// TryAuthOrSecure starts another pass; every other path sets LastStatus and breaks out.
        /// </summary>
        protected async Task<iResult> DoHttpGet()
        {
            while (true)
            {
                // Lets the authenticator fill in security, such as the Authorization line, before
                // each send. A failure copies its status and returns without sending.
                if (authenticator.GetAuthCredential(ref security) == iResult.N_FAILURE)
                {
                    LastStatus.SetStatus(authenticator.Status);
                    return iResult.N_FAILURE;
                }

                httpWebRequest.Method = "GET";
                httpWebRequest.AllowWriteStreamBuffering = false;
                httpWebRequest.AllowReadStreamBuffering = false;
                httpWebRequest.UserAgent = RequestUserAgent;

                // Sends the Authorization header up front whenever a challenge type is known,
                // instead of waiting for a 401.
                if (security.AuthChallengeType != HTTPAuthChallengeEnum.AUTH_CHALLENGE_NONE)
                {
                    httpWebRequest.PreAuthenticate = true;
                    httpWebRequest.Headers["Authorization"] = security.AuthorizationLine;
                }

                try
                {
                    // Error statuses such as 401 arrive here as responses; only transport failures
                    // throw.
                    httpWebResponse = await httpWebRequest.GetResponseNoExceptionAsync();
                    if (HTTPReadResponseHeader() == HttpStatusCode.OK)
                    {
                        LastStatus.SetStatus(iStatus.Success);
                        Logger.Debug("DoHttpGet(): Request Successful.");
                        break;
                    }
                    else if (TryAuthOrSecure() == iResult.N_SUCCESS)
                    {
                        ReConnect();
                        continue;
                    }

                    // Maps the status that could not be handled, for example 404 to
                    // IncompatibleServer, into LastStatus.
                    InterpretResponseCode();
                }
                catch (WebException wEx)
                {
                    // ConnectFailure is reported as ConnectionTimedOut and NameResolutionFailure
                    // as ServerNotFound; any other WebException becomes Failure.
                    if (wEx.Status == WebExceptionStatus.ConnectFailure)
                    {
                        Logger.Error("DoHttpGet() : WebException - connection failed");
                        LastStatus.SetStatus(iStatus.ConnectionTimedOut);
                    }
                    else if (wEx.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        Logger.Error("DoHttpGet() : WebException - server not found");
                        LastStatus.SetStatus(iStatus.ServerNotFound);
                    }
                    else
                    {
                        Logger.Error(wEx, "DoHttpGet() : WebException occurred.");
                        LastStatus.SetStatus(iStatus.Failure);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "DoHttpGet() : Exception occurred.");
                    LastStatus.SetStatus(iStatus.Failure);
                }

                break;
            }
            return LastStatus.Result;
        }

        
        /// <summary>
        /// Sends contentHeaderBuffer and, when a path is given, streams that file after it. Both
        /// 200 and 207 count as success, and retries follow the same rules as DoHttpGet.
        /// </summary>
        protected async Task<iResult> DoHttpPost(byte[] contentHeaderBuffer, string fileAttachmentPath = null)
        {
            while (true)
            {
                if (authenticator.GetAuthCredential(ref security) == iResult.N_FAILURE)
                {
                    Logger.Warn("DoHttpPost() : Failed to get Auth credentials.");
                    LastStatus.SetStatus(authenticator.Status);
                    return iResult.N_FAILURE;
                }

                httpWebRequest.Method = "POST";
                httpWebRequest.AllowWriteStreamBuffering = false;
                httpWebRequest.AllowReadStreamBuffering = false;
                httpWebRequest.Accept = GetContentType();
                httpWebRequest.Headers["Cache-Control"] = "no-cache";
                httpWebRequest.Headers["Pragma"] = "no-cache";
                httpWebRequest.UserAgent = RequestUserAgent;
                httpWebRequest.KeepAlive = true;

                if (security.AuthChallengeType != HTTPAuthChallengeEnum.AUTH_CHALLENGE_NONE)
                {
                    httpWebRequest.PreAuthenticate = true;
                    httpWebRequest.Headers["Authorization"] = security.AuthorizationLine;
                }

                // Without a file the exact length is known, so a fixed Content-Length is sent;
                // with a file the body is sent chunked.
                if (fileAttachmentPath == null)
                {
                    httpWebRequest.ContentLength = contentHeaderBuffer.Length;
                }
                else
                {
                    /*
                     * The HTTPWebRequest class does not buffer request data by default. The Automatic Response Buffering 
                     * and Automatic Buffering properties control buffering of data sent and received using an instance 
                     * of this class. buffer size is 1GB by default if for some reason this fails then use the chunked 
                     * transfer encoding below.
                     * Reference: http://msdn.microsoft.com/en-us/library/chkb7flt.aspx
                     * to enable fixed content length see the link above.
                     */
                    httpWebRequest.SendChunked = true;

                }

                System.IO.FileStream filestream = null;
                try
                {
                    Stream reqStream = await httpWebRequest.GetRequestStreamAsync();
                    reqStream.Write(contentHeaderBuffer, 0, contentHeaderBuffer.Length);

                    if (fileAttachmentPath != null)
                    {
                        // FileMode.Open throws if the file is missing. That is caught below and
                        // reported as Failure.
                        // Opened for reading only, so a read-only file, or one another process is
                        // writing, can still be sent.
                        filestream = new System.IO.FileStream(fileAttachmentPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                        long FileSizeInBytes = filestream.Length;
                        long DataSentInBytes = 0;
                        int progressPercentage = 0;
                        int lastProgressPercent = 0;

                        while (true)
                        {
                            // The last read may fill the buffer only partly, so only numBytesRead
                            // bytes are written.
                            byte[] readBuffer = new byte[4096];
                            int numBytesRead = await filestream.ReadAsync(readBuffer, 0, readBuffer.Length);

                            if (numBytesRead <= 0)
                                break;

                            await reqStream.WriteAsync(readBuffer, 0, numBytesRead);
                            await reqStream.FlushAsync();

                            DataSentInBytes += numBytesRead;
                            lastProgressPercent = progressPercentage;
                            // Whole percent of the file sent; for example 10,000 of 40,960 bytes
                            // gives 24. The callback fires only when the value rises, so at most
                            // once per percent. An empty file leaves the loop at its first read,
                            // before this division.
                            progressPercentage = (int)((double)DataSentInBytes / FileSizeInBytes * 100.0d);
                            if (progressPercentage > lastProgressPercent)
                            {
                                if (ProgressCallback != null)
                                {
                                    ProgressCallback(progressPercentage);
                                }
                            }
                        }

                        filestream.Close();
                    }

                    reqStream.Close();
                    // The request stream must be closed before the response is requested.
                    httpWebResponse = await httpWebRequest.GetResponseNoExceptionAsync();
                    HttpStatusCode returncode = HTTPReadResponseHeader();
                    if (returncode == HttpStatusCode.OK || returncode == (HttpStatusCode)207)
                    {
                        LastStatus.SetStatus(iStatus.Success);
                        // For uploads, the callback receives 100 after the server accepts the
                        // body.
                        if (fileAttachmentPath != null)
                        {
                            if (ProgressCallback != null)
                            {
                                ProgressCallback(100);
                            }
                        }
                        
                        Logger.Debug("DoHttpPost(): Request Successful.");
                        break;
                    }
                    else if (TryAuthOrSecure() == iResult.N_SUCCESS)
                    {
                        // On a retry the whole body, including the file from its start, is sent
                        // again on the new request.
                        ReConnect();
                        continue;
                    }

                    InterpretResponseCode();
                }
                catch (WebException wEx)
                {
                    // Unlike DoHttpGet, a name-resolution failure here is reported as a plain
                    // Failure.
                    if (wEx.Status == WebExceptionStatus.ConnectFailure)
                    {
                        Logger.Error("DoHttpPost() : Web exception - connection failed.");
                        LastStatus.SetStatus(iStatus.ConnectionTimedOut);
                    }
                    else
                    {
                        Logger.Error(wEx, "DoHttpPost() : Web exception");
                        LastStatus.SetStatus(iStatus.Failure);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "DoHttpPost() : Exception occurred");
                    LastStatus.SetStatus(iStatus.Failure);
                }
                finally
                {
                    // Also on a failed write, so the file isn't left open.
                    filestream?.Close();
                }

                break;
            }
    
            return LastStatus.Result;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// For a 401, the challenge type is taken from the upper-cased WWW-Authenticate header, the
        /// realm from the header as sent.
        /// Basic wins when both Basic and Digest are offered, and Basic is assumed when the header
        /// is missing. For a 301, the Location header is kept for TryAuthOrSecure.
        /// </summary>
        private HttpStatusCode HTTPReadResponseHeader()
        {
            if (httpWebResponse.StatusCode == HttpStatusCode.Unauthorized)
            {
                string wwwAuthHeader = httpWebResponse.Headers["WWW-AUTHENTICATE"];
                if (!string.IsNullOrEmpty(wwwAuthHeader))
                {
                    wwwAuthHeader = wwwAuthHeader.ToUpper();
                    if (wwwAuthHeader.Contains("BASIC"))
                        security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;
                    else if (wwwAuthHeader.Contains("DIGEST"))
                        security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_DIGEST;
                    else
                        security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_NONE;

                    if (wwwAuthHeader.Contains("REALM"))
                    {
                        // The realm is the value after "realm=" as the server sent it, up to the
                        // next parameter and with quotes trimmed. For example,
                        // Digest realm="Printers", nonce="ab" gives Printers.
                        String[] RealmStrArray = httpWebResponse.Headers["WWW-AUTHENTICATE"].Substring(wwwAuthHeader.IndexOf("REALM")).Split('=');
                        String RealmValue = RealmStrArray[1].Split(',')[0].Trim().Trim('\"');

                        security.Realm = RealmValue;
                    }

                }
                else
                {
                    security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;
                }
            }
            else if (httpWebResponse.StatusCode == HttpStatusCode.MovedPermanently)
            {
                RedirectedUri = httpWebResponse.Headers["Location"];
            }
            return httpWebResponse.StatusCode;
        }
        
        /// <summary>
        /// Decides whether the last non-200 response may be retried, adjusting security or reqUri
        /// for the retry. N_SUCCESS means retry and N_FAILURE means give up.
        /// </summary>
        private iResult TryAuthOrSecure()
        {
            // A 401 is retried only when a LoginRequest credential exists and the connection was
            // not already SSL. For example, a first 401 over plain HTTP with stored credentials
            // upgrades to SSL and retries; a second 401, now over SSL, gives up.
            if (httpWebResponse.StatusCode == HttpStatusCode.Unauthorized)
            {
                LastStatus.SetStatus(iStatus.AuthenticationFailed);
                authenticator.Status = iStatus.AuthenticationFailed;

                // Without credentials the upgrade still sets SSL and Basic for this object's next
                // send, but the current request stops.
                if (!authenticator.IsCredentialExists(CredentialSource.LoginRequest))
                {
                    UpgradeRequest();
                    return iResult.N_FAILURE;
                }

                if (security.WireProtocolType == HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL &&
                        authenticator.IsCredentialExists(CredentialSource.LoginRequest))
                {
                    UpgradeRequest();
                    return iResult.N_FAILURE;
                }

                UpgradeRequest();
                return iResult.N_SUCCESS;
            }
            else if (httpWebResponse.StatusCode == HttpStatusCode.UpgradeRequired)
            {
                UpgradeRequest();
                return iResult.N_SUCCESS;
            }
            else if(httpWebResponse.StatusCode == HttpStatusCode.MovedPermanently &&
                        !String.IsNullOrEmpty(RedirectedUri) &&
                        RedirectedCount < REDIRECT_COUNT_MAX)
            {
                reqUri = new IppUri(RedirectedUri);
                RedirectedCount++;
                return iResult.N_SUCCESS;
            }

            return iResult.N_FAILURE;
        }

        /// <summary>
        /// Any status not listed, such as 403 or 500, is reported as ServiceUnavailable.
        /// </summary>
        private iStatus InterpretResponseCode()
        {
            iStatus result = iStatus.Failure;

            switch (httpWebResponse.StatusCode)
            {
                case HttpStatusCode.OK:
                    result = iStatus.Success;
                    break;

                case HttpStatusCode.NotFound:
                    result = iStatus.IncompatibleServer;
                    break;

                case HttpStatusCode.Unauthorized:
                    result = iStatus.AuthenticationFailed;
                    break;

                case HttpStatusCode.ServiceUnavailable:
                    result = iStatus.ServiceUnavailable;
                    break;

                default:
                    result = iStatus.ServiceUnavailable;
                    break;
            }

            LastStatus.SetStatus(result);

            return result;
        }
        #endregion

        private bool ValidateServerCertificate(object obj, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                             System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            // Any policy error, such as a name mismatch or an untrusted chain, rejects the
            // server's certificate.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
