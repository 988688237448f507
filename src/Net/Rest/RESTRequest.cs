/*
 * Sends JSON REST requests through the shared HTTP request base and turns replies into .NET
 * objects. SendRequest serializes a DTO and posts it, and ExecuteRequest issues a GET. After a
 * successful transfer, both hand the reply to ProcessResponse. That method parses it through
 * RESTResponse, copies the parse status into LastStatus and closes the HTTP response. Callers read
 * the parsed object afterwards through GetResponse.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using iPrint.Common.Logging;
using iPrint.Common.Print;
using iPrint.Common.Net.Security;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Windows;
using iPrint.Common.Utils;

namespace iPrint.Common.Net.Rest
{
	internal class RESTRequest  : Http.iPrintHttpRequest
    {
        private RESTResponse restResponse;
        protected override string RequestUserAgent { get { return "Novell iPrint Client - v06.23.00"; } }

        public RESTRequest(iPrintContext context, IppUri ippUri, ref HttpSecurity security) 
                                                                : base(context, ippUri, ref security)
        {
        }

        protected override string GetContentType()
        {
            // Reported to the base request class as the content type of posted bodies.
            return "application/json";
        }

        internal RESTResponse GetResponse()
        {
            // Null until ProcessResponse has parsed a reply with a non-null type. After that it
            // holds the latest parse.
            return restResponse;
        }

        internal async Task<iReturnStatus> ExecuteRequest(Type responseType)
        {
            iResult r = await DoHttpGet();
            // On a failed GET nothing is parsed, and the returned status is whatever the base
            // request left in LastStatus.
            if (r == iResult.N_SUCCESS)
            {
                // Process Response
                ProcessResponse(responseType);
            }
            return LastStatus;
        }
        
        internal async Task<iReturnStatus> SendRequest(object requestDto, Type type)
        {
            byte[] content = Serialize(requestDto);
            // Null means serialization failed and LastStatus already says JsonParseError, so
            // nothing is posted.
            if (content != null)
            {
                // For trace purpose
                string msg = Encoding.ASCII.GetString(content);
                // ASCII decoding is only for the log. Non-ASCII bytes show as "?" there, while the
                // posted bytes are unchanged.
                Logger.Debug("SendRequest(): Json Request: " + JSonHelper.Format(msg));
                // End

                iResult r = await DoHttpPost(content);
                if (r == iResult.N_SUCCESS)
                {
                    ProcessResponse(type);
                }
            }
            return LastStatus;
        }

        private byte[] Serialize(object requestDto)
        {
            // Convert Request object to stream type
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // Uses the object's runtime type, so a derived DTO is written with its own
                    // data members. A null DTO throws here and lands in the general catch with the
                    // same JsonParseError.
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(requestDto.GetType());
                    ser.WriteObject(ms, requestDto);
                    return ms.ToArray();
                }
            }
            catch (System.Runtime.Serialization.SerializationException se)
            {
                Logger.Error(se, "JsonParse() : Serialization exception occured");
                LastStatus.SetStatus(iStatus.JsonParseError);
            }
            catch (Exception e)
            {
                Logger.Error(e, "JsonParse() : Exception occured");
                LastStatus.SetStatus(iStatus.JsonParseError);
            }
            return null;
        }

        /// <summary>
        /// Processes a JSON response, by converting it to corresponding .NET class.
        /// </summary>
        /// <param name="responseType">Type the response is converted to.</param>
        internal iResult ProcessResponse(Type responseType)
        {
            // Stays N_FAILURE with no HTTP response or no target type. With a null type the
            // response is still closed and LastStatus is left unchanged.
            iResult result = iResult.N_FAILURE;
            if (httpWebResponse != null)
            {
                if (responseType != null)
                {
                    restResponse = RESTResponse.ParseResponse(httpWebResponse, responseType);
                    // The parse's status becomes LastStatus, so a reply that can't be parsed
                    // ends as JsonParseError.
                    LastStatus.SetStatus(restResponse.LastStatus.Status);
                    result = LastStatus.Result;
                }
                // Close connection
                httpWebResponse.Close();
            }
            return result;
        }
    }
}
