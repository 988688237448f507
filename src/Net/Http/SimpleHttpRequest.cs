/*
 * Performs one GET and captures the body as UTF-8 text. Create builds the IppUri and, for a secure
 * URI, presets SSL and Basic auth before the base constructor builds the request. ExecuteRequest
 * runs the base class's GET loop, reads the body only on success, and returns the shared
 * LastStatus whatever the outcome.
 */
using iPrint.Common.Logging;
using iPrint.Common.Net.Security;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace iPrint.Common.Net.Http
{
    public class SimpleHttpRequest : iPrintHttpRequest
    {
        private string _responseString;

        public string ResponseString => _responseString;

        private SimpleHttpRequest(iPrintContext context, IppUri ippUri, ref HttpSecurity security) : base(context, ippUri, ref security) { }

        public static SimpleHttpRequest Create(iPrintContext context, string strUri)
        {
            IppUri ippUri = new IppUri(strUri);
            HttpSecurity security = new HttpSecurity();
            // Presetting Basic here makes the first GET send an Authorization header rather than
            // waiting for a 401.
            if (ippUri.Secure)
            {
                security.WireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL;
                security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;
            }

            return new SimpleHttpRequest(context, ippUri, ref security);
        }

        protected override string GetContentType()
        {
            return "application/text";
        }

        public async Task<iReturnStatus> ExecuteRequest()
        {
            if ((await DoHttpGet()) == iResult.N_SUCCESS)
            {
                if (httpWebResponse != null)
                {
                    using (Stream stream = httpWebResponse.GetResponseStream())
                    {
                        StreamReader sr = new StreamReader(stream, Encoding.UTF8);
                        _responseString = sr.ReadToEnd();
                        sr.Close();
                    }
                    httpWebResponse.Close();
                }
            }

            // On failure ResponseString keeps its earlier value, which is null if no request on
            // this object has succeeded.
            return LastStatus;
        }
    }
}
