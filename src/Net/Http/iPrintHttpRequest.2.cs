/*
 * Abstract base for the client's HTTP GET and POST requests; subclasses supply only the content
 * type. The constructor stores the login credential, the progress callback and a shared
 * HttpSecurity object, then builds the first HttpWebRequest through Connect. DoHttpGet and
 * DoHttpPost each loop: fetch credentials, set headers, send, then let HTTPReadResponseHeader
 * record any auth challenge or redirect target. On a non-success code, TryAuthOrSecure decides
 * whether to retry. A retry goes through ReConnect, which builds a fresh request; otherwise
 * InterpretResponseCode maps the code. The outcome is kept in LastStatus, and both methods return
 * LastStatus.Result.
 */
namespace iPrint.Common.Net.Http
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;

    using iPrint.Common.Logging;
    using iPrint.Common.Net.Security;

    public abstract class iPrintHttpRequest
    {

        #region Request Members

        /// <summary>
        /// Target of the request; Connect may set its secure flag, and TryAuthOrSecure replaces it
        /// with a redirect target.
        /// </summary>
        protected IppUri reqUri;
        /// <summary>
        /// Replaced on every Connect, because an HttpWebRequest can be sent only once.
        /// </summary>
        protected HttpWebRequest httpWebRequest = null;

        protected WebProxy proxyObject = null;

        #endregion

        #region Response Members

        /// <summary>
        /// RedirectedCount is never reset, so across the object's whole life at most five 301
        /// redirects are followed; the sixth ends the request as a failure.
        /// </summary>
        private const int REDIRECT_COUNT_MAX = 5;
        private string RedirectedUri = null;
        private int RedirectedCount = 0;

        /// <summary>
        /// Shared with the caller through the constructor's ref parameter. A switch to SSL, a
        /// challenge type or a realm set here therefore carries over to later requests built with
        /// the same object.
        /// </summary>
        protected HttpSecurity security = null;

        protected HttpWebResponse httpWebResponse = null;

        /// <summary>
        /// Receives upload percentages, but only while DoHttpPost sends a file attachment.
        /// </summary>
        private Action<int> ProgressCallback = null;

        #endregion

        #region Properties
        /// <summary>
        /// Used as the request ContentType and, in POST, as the Accept header.
        /// </summary>
        protected abstract string GetContentType();

        protected virtual string RequestUserAgent => "Novell iPrint Client - v06";

        /// <summary>
        /// Set only when the global configuration enables a proxy.
        /// </summary>
        protected bool ProxyEnabled { get; set; }

        #endregion

        /// <summary>
        /// Holds the current credential; GetAuthCredential prepares the security object before
        /// every attempt.
        /// </summary>
        protected Authenticator authenticator = new Authenticator();
        /// <summary>
        /// The last outcome of any request step; the Do* methods return its Result.
        /// </summary>
        internal iReturnStatus LastStatus = new iReturnStatus();

        /// <summary>
        /// Exceptions here are logged and rethrown, so a failed constructor never yields a
        /// half-built request.
        /// </summary>
        public iPrintHttpRequest(iPrintContext context, IppUri ippUri, ref HttpSecurity httpSecurity)
        {
            try
            {
                if (context != null)
                {
                    UserProfile userProfile = context.GetUserProfile();
                    if (context.Authenticated && userProfile != null)
                    {
                        // Login credentials are added only when the context is authenticated and
                        // has a user profile.
                        AddLoginCredential(userProfile.UserName, userProfile.Password, userProfile.AccessToken);
                    }
                    if (context.progressCallBack != null)
                    {
                        ProgressCallback = context.progressCallBack;
                    }
                }

                reqUri = ippUri;
                // When the caller passes null, a new security object is created, marked SSL if the
                // URI is already secure, and written back through ref. The caller can then pass it
                // to the next request to keep the negotiated settings.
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

                // This setting is process-wide and limits every later connection in the process to
                // TLS 1.2 or 1.3.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12;

                Connect();
            }
            catch (Exception e)
            {
                Logger.Error($"iPrintHttpRequest(): Exception while creating RequestObject. {e.Message}");
                throw e;
            }
        }
        /// <summary>
        /// Builds a fresh request from the current reqUri and security settings; it is called once
        /// at construction and again for every retry.
        /// </summary>
        private void Connect()
        {
            // The secure flag is set before HttpUri is read, so an upgrade made by UpgradeRequest
            // takes effect in the rebuilt request.
            if (security.WireProtocolType == HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL)
            {
                reqUri.Secure = true;
            }

            this.httpWebRequest = (HttpWebRequest) WebRequest.CreateHttp(reqUri.HttpUri);
            if (Globals.config.UseProxy)
            {
                this.ProxyEnabled = true;
                this.proxyObject = new WebProxy(Globals.config.ProxyUrl);
                this.httpWebRequest.Proxy = this.proxyObject;
            }

            this.httpWebRequest.ContentType = GetContentType();
            // Accepts a server certificate only when there are no SSL policy errors; otherwise the
            // send fails with a WebException.
            this.httpWebRequest.ServerCertificateValidationCallback = ValidateCertificateCallback;
            // Cleared so a response from an earlier attempt is not read for the new request.
            this.httpWebResponse = null;
        }

        /// <summary>
        /// Closes the previous response first, releasing its connection, before a new request
        /// replaces the old one.
        /// </summary>
        private void ReConnect()
        {
            if (this.httpWebResponse != null)
            {
                this.httpWebResponse.Close();
            }
            Connect();
        }

        /// <summary>
        /// Switches to SSL for the next attempt. When no challenge type is known yet, it also
        /// assumes Basic, so the retry sends an Authorization header preemptively.
        /// </summary>
        private void UpgradeRequest()
        {
            this.security.WireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL;
            if (this.security.AuthChallengeType == HTTPAuthChallengeEnum.AUTH_CHALLENGE_NONE)
            {
                this.security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;
            }
            this.reqUri.Secure = true;
        }
        /// <summary>
        /// Replaces any existing credential. Its LoginRequest source is what TryAuthOrSecure checks
        /// before it retries after a 401.
        /// </summary>
        internal void AddLoginCredential(string username, string password, string accessToken = null)
        {
            this.authenticator.currentCredential = new Credential
            {
                UserName = username,
                PassWord = password,
                Source = CredentialSource.LoginRequest,
                AccessToken = accessToken
            };
        }

        /// <summary>
        /// A pass ends with a break unless TryAuthOrSecure asks for a retry. Outcomes: 200 gives
        /// Success; a connect failure gives ConnectionTimedOut; a name-resolution failure gives
        /// ServerNotFound; any other exception gives Failure. Any other status code is mapped by
        /// InterpretResponseCode.
        /// </summary>
        protected async Task<iResult> DoHttpGet()
        {
            while (true)
            {
                // If credentials can't be obtained, the method returns at once with the
                // authenticator's status.
                if (iResult.N_FAILURE == this.authenticator.GetAuthCredential(ref this.security))
                {
                    LastStatus.SetStatus(this.authenticator.Status);
                    return (iResult.N_FAILURE);
                }

                this.httpWebRequest.Method = "GET";
                this.httpWebRequest.AllowWriteStreamBuffering = false;
                this.httpWebRequest.AllowReadStreamBuffering = false;
                this.httpWebRequest.UserAgent = RequestUserAgent;

                // The header value comes from the security object, which GetAuthCredential has
                // just updated by ref.
                if (this.security.AuthChallengeType != HTTPAuthChallengeEnum.AUTH_CHALLENGE_NONE)
                {
                    this.httpWebRequest.PreAuthenticate = true;
                    this.httpWebRequest.Headers["Authorization"] = security.AuthorizationLine;
                }

                try
                {
                    // Error status codes come back as responses here, so only transport failures
                    // reach the catch blocks.
                    httpWebResponse = (await httpWebRequest.GetResponseNoExceptionAsync()) as HttpWebResponse;

                    // Besides returning the code, this records the auth challenge or redirect
                    // location that TryAuthOrSecure relies on.
                    if (HTTPReadResponseHeader() == HttpStatusCode.OK)
                    {
                        LastStatus.SetStatus(iStatus.Success);
                        Logger.Debug("DoHttpGet(): Request Successful.");
                        break;
                    }

                    // A retry rebuilds the request and starts the loop again, fetching credentials
                    // again.
                    if (TryAuthOrSecure() == iResult.N_SUCCESS)
                    {
                        ReConnect();
                        continue;
                    }

                    InterpretResponseCode();
                }
                catch (WebException e)
                {
                    if (e.Status == WebExceptionStatus.ConnectFailure)
                    {
                        Logger.Error("DoHttpGet() : WebException - connection failed");
                        LastStatus.SetStatus(iStatus.ConnectionTimedOut);
                        break;
                    }
                    else if (e.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        Logger.Error("DoHttpGet() : WebException - server not found");
                        LastStatus.SetStatus(iStatus.ServerNotFound);
                        break;
                    }

                    Logger.Error(e, "DoHttpGet() : WebException occurred.");
                    LastStatus.SetStatus(iStatus.Failure);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "DoHttpGet() : Exception occurred.");
                    LastStatus.SetStatus(iStatus.Failure);
                }

                // Reached after a mapped error or a caught exception, so those cases never loop.
                break;
            }
            return LastStatus.Result;
        }

        /// <summary>
        /// Same retry loop as DoHttpGet. The body is contentHeaderBuffer, followed by the file when
        /// a path is given; 200 and 207 both count as success. Unlike GET, a name-resolution
        /// failure is reported as plain Failure.
        /// </summary>
        protected async Task<iResult> DoHttpPost(byte[] contentHeaderBuffer, string fileAttachmentPath = null)
        {
            while (true)
            {
                if (iResult.N_FAILURE == this.authenticator.GetAuthCredential(ref this.security))
                {
                    Logger.Warn("DoHttpPost() : Failed to get Auth credentials.");
                    LastStatus.SetStatus(this.authenticator.Status);
                    return (iResult.N_FAILURE);
                }

                this.httpWebRequest.Method = "POST";
                this.httpWebRequest.AllowWriteStreamBuffering = false;
                this.httpWebRequest.AllowReadStreamBuffering = false;
                // Each POST asks for a reply in the same content type that it sends.
                this.httpWebRequest.Accept = GetContentType();

                // Both headers are set so the request and its reply are not cached.
                this.httpWebRequest.Headers["Cache-Control"] = "no-cache";
                this.httpWebRequest.Headers["Pragma"] = "no-cache";
                this.httpWebRequest.UserAgent = RequestUserAgent;
                this.httpWebRequest.KeepAlive = true;

                if (this.security.AuthChallengeType != HTTPAuthChallengeEnum.AUTH_CHALLENGE_NONE)
                {
                    this.httpWebRequest.PreAuthenticate = true;
                    this.httpWebRequest.Headers["Authorization"] = security.AuthorizationLine; 
                }

                if (fileAttachmentPath == null)
                {
                    // POST content does not include file content
                    this.httpWebRequest.ContentLength = contentHeaderBuffer.Length;
                }
                else
                {
                    // POST content will include the file content, send content chunked
                    this.httpWebRequest.SendChunked = true;
                }

                // Declared outside the try so the finally block can close it.
                FileStream filestream = null;
                try
                {
                    Stream requestStream = await httpWebRequest.GetRequestStreamAsync();

                    // POST Request data
                    requestStream.Write(contentHeaderBuffer, 0, contentHeaderBuffer.Length);

                    if (fileAttachmentPath != null)
                    {
                        // Send file attachment
                        // Read access only, so a read-only file, or one another process is
                        // writing, can still be sent.
                        filestream = new FileStream(fileAttachmentPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        long FileSizeInBytes = filestream.Length;
                        long DataSentInBytes = 0;
                        int progressPercentage = 0;

                        while (true)
                        {
                            int prevProgressPercentage = progressPercentage;
                            // Each chunk is at most 4096 bytes.
                            byte[] readBuffer = new byte[4096];

                            int numBytesRead = await filestream.ReadAsync(readBuffer, 0, readBuffer.Length);
                            // At end of file the loop ends before any division, so an empty file
                            // never divides by its zero size.
                            if (numBytesRead <= 0)
                            {
                                break;
                            }
                            await requestStream.WriteAsync(readBuffer, 0, numBytesRead);
                            await requestStream.FlushAsync();

                            DataSentInBytes += numBytesRead;
                            prevProgressPercentage = progressPercentage;
                            // For example, a 10000-byte file gives 40 after the first 4096 bytes,
                            // 81 after 8192, and 100 after the last 1808.
                            progressPercentage = (int)(((DataSentInBytes * 1.0) / (FileSizeInBytes * 1.0)) * 100);

                            // The callback fires only when the whole-number percentage rises, so a
                            // large file reports at most about 100 times.
                            if (progressPercentage > prevProgressPercentage)
                            {
                                if (ProgressCallback != null)
                                {
                                    ProgressCallback(progressPercentage);
                                }
                            }
                        }
                        filestream.Close();
                    }

                    // Closing the stream completes the request body before the response is
                    // awaited.
                    requestStream.Close();

                    httpWebResponse = (await httpWebRequest.GetResponseNoExceptionAsync()) as HttpWebResponse;

                    HttpStatusCode StatusCode = HTTPReadResponseHeader();
                    // 207 (Multi-Status) is also treated as success.
                    if (StatusCode == HttpStatusCode.OK || StatusCode == (HttpStatusCode)207)
                    {
                        LastStatus.SetStatus(iStatus.Success);

                        // Ensures that a file upload's progress callback ends at 100 on success.
                        if (fileAttachmentPath != null && ProgressCallback != null)
                        {
                            ProgressCallback(100);
                        }
                        Logger.Debug("DoHttpPost(): Request Successful.");
                        break;
                    }
                    else if (TryAuthOrSecure() == iResult.N_SUCCESS)
                    {
                        // On a retry the file is reopened on the next pass, so the whole body is
                        // sent again from the start.
                        ReConnect();
                        continue;
                    }

                    InterpretResponseCode();
                }
                catch (WebException e)
                {
                    if (e.Status == WebExceptionStatus.ConnectFailure)
                    {
                        Logger.Error("DoHttpPost() : Web exception - connection failed.");
                        LastStatus.SetStatus(iStatus.ConnectionTimedOut);
                        break;
                    }

                    Logger.Error(e, "DoHttpPost() : Web exception");
                    LastStatus.SetStatus(iStatus.Failure);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "DoHttpPost() : Exception occurred");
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

        /// <summary>
        /// Reads the response only for what later steps need: for 401, the challenge scheme and
        /// realm go into security; for 301, the Location header is kept for TryAuthOrSecure.
        /// </summary>
        private HttpStatusCode HTTPReadResponseHeader()
        {
            if (httpWebResponse.StatusCode == HttpStatusCode.Unauthorized)
            {
                // 401 - UNAUTHORIZED
                string response = httpWebResponse.Headers[HttpResponseHeader.WwwAuthenticate];

                if (!String.IsNullOrEmpty(response))
                {
                    // Upper-casing makes the scheme and realm matching case-insensitive; the
                    // stored realm keeps the case the server sent.
                    response = response.ToUpper();
                    // Basic is checked before Digest, so a header that offers both selects Basic.
                    if (response.Contains("BASIC"))
                    {
                        security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;
                    }
                    else if (response.Contains("DIGEST"))
                    {
                        security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_DIGEST;
                    }
                    else
                    {
                        security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_NONE;
                    }

                    // Always expecting best case scenario
                    if (response.Contains("REALM"))
                    {
                        // Takes the text after the first '=' following realm, up to the next
                        // parameter. Example: Digest realm="Print", nonce="ab" gives Print.
                        string realm = httpWebResponse.Headers[HttpResponseHeader.WwwAuthenticate].Substring(response.IndexOf("REALM")).Split('=')[1].Split(',')[0].Trim().Trim('"');
                        security.Realm = realm;
                    }
                }
                else
                { 
                    // For print server, the server doesn't give the authentication type. 
                    // But it needs authentication as response is 401 - UNAUTHORIZED.
                    // So just forcibly set Basic...Anyway the next authentication happens with basic.
                    security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;
                }
            }

            // 301 - MOVED PERMANENTLY
            else if (httpWebResponse.StatusCode == HttpStatusCode.MovedPermanently)
            {
                // May be null when the header is missing; TryAuthOrSecure then declines the
                // redirect.
                RedirectedUri = httpWebResponse.Headers[HttpResponseHeader.Location];
            }

            return httpWebResponse.StatusCode;
        }

        /// <summary>
        /// N_SUCCESS means "rebuild and retry". On a 401 the status becomes AuthenticationFailed. A
        /// retry follows only when a login credential exists and the connection is not yet SSL. For
        /// example, plain HTTP with a login gets 401, moves to SSL and retries; a second 401 then
        /// stops. Without a login the upgrade still happens, but there is no retry. 426 always
        /// upgrades and retries; 301 retries while a target exists and the count allows.
        /// </summary>
        private iResult TryAuthOrSecure()
        {
            // This method decides, should we retry after 401 response, if so, what wire protocol to use.
            if (httpWebResponse.StatusCode == HttpStatusCode.Unauthorized)
            {
                LastStatus.SetStatus(iStatus.AuthenticationFailed);
                this.authenticator.Status = iStatus.AuthenticationFailed;

                if (!authenticator.IsCredentialExists(CredentialSource.LoginRequest))
                {
                    UpgradeRequest();
                    return iResult.N_FAILURE;
                }

                if ((HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL == this.security.WireProtocolType)
                    && (true == authenticator.IsCredentialExists(CredentialSource.LoginRequest)))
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
            else if (httpWebResponse.StatusCode == HttpStatusCode.MovedPermanently)
            {
                if (!String.IsNullOrEmpty(RedirectedUri) && (RedirectedCount < REDIRECT_COUNT_MAX))
                {
                    // Connect rebuilds the request from this new URI on the ReConnect that
                    // follows.
                    reqUri = new IppUri(RedirectedUri);
                    RedirectedCount++;
                    return iResult.N_SUCCESS;
                }
            }
            
            return iResult.N_FAILURE;
        }

        /// <summary>
        /// Every code not listed, including other 3xx, 4xx and 5xx codes, maps to
        /// ServiceUnavailable, and 404 maps to IncompatibleServer. The status is stored in
        /// LastStatus; callers in this class ignore the return value.
        /// </summary>
        private iStatus InterpretResponseCode()
        {
            iStatus status = iStatus.Failure;
            switch (httpWebResponse.StatusCode)
            {
                case HttpStatusCode.OK:
                    status = iStatus.Success;
                    break;

                case HttpStatusCode.NotFound:
                    status = iStatus.IncompatibleServer;
                    break;

                case HttpStatusCode.Unauthorized:
                    status = iStatus.AuthenticationFailed;
                    break;

                case HttpStatusCode.ServiceUnavailable:
                    status = iStatus.ServiceUnavailable;
                    break;

                default:
                    status = iStatus.ServiceUnavailable;
                    break;
            }
            LastStatus.SetStatus(status);
            return (status);

        }

        private bool ValidateCertificateCallback(object obj, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
    }

}
