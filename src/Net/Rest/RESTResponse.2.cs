/*
 * Wraps an HTTP response and, when its content type is JSON, deserializes the body into the
 * requested type with DataContractJsonSerializer, recording the outcome in LastStatus. Callers
 * read responseObject afterwards; it stays null for non-JSON responses and for failed parses.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;

using iPrint.Common.Logging;

namespace iPrint.Common.Net.Rest
{
    internal class RESTResponse
    {
        private HttpWebResponse _httpResponse;
        internal iReturnStatus LastStatus = new iReturnStatus();

        internal object responseObject = null;

        public RESTResponse(HttpWebResponse httpResponse)
        {
             _httpResponse = httpResponse;
        }

        internal static RESTResponse ParseResponse(HttpWebResponse httpWebResponse, Type responseType)
        {
            RESTResponse restResponse = new RESTResponse(httpWebResponse);

            // Non-JSON bodies are not read, which leaves responseObject null and LastStatus
            // untouched.
            if(httpWebResponse.ContentType.Contains("application/json"))
            {
                restResponse.JsonDeserialize(responseType);
            }
            return restResponse;
        }

        internal bool JsonDeserialize(Type responseType)
        {
            try
            {
                using (Stream stream = _httpResponse.GetResponseStream())
                {
                    DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(responseType);
                    // The body is parsed before the status code is checked, so a 401 response with
                    // a JSON body still yields an object and is then marked AuthenticationFailed.
                    this.responseObject = jsonSerializer.ReadObject(stream);
                    if (this.responseObject == null)
                    {
                        Logger.Error("JsonParse() : Unable to parse json. Response object is null.");
                        LastStatus.SetStatus(iStatus.JsonParseError);
                    }
                    else if((int) this._httpResponse.StatusCode >= 400) 
                    {
                        LastStatus.Result = iResult.N_FAILURE;
                        LastStatus.Status = this._httpResponse.StatusCode == HttpStatusCode.Unauthorized ? iStatus.AuthenticationFailed : iStatus.UnknownError;
                    }
                }
            }
            catch (SerializationException se)
            {
                Logger.Error(se, "JsonParse() : Serialization exception occured");
                LastStatus.SetStatus(iStatus.JsonParseError);
            }
            catch (Exception e)
            {
                Logger.Error(e, "JsonParse() : Exception occured");
                LastStatus.SetStatus(iStatus.JsonParseError);
            }
            // Returns whether LastStatus still holds N_SUCCESS; ParseResponse discards this value,
            // and callers read LastStatus instead.
            return LastStatus.Result == iResult.N_SUCCESS;
        }
    }
}
