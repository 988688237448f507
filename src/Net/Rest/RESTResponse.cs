/*
 * Wraps an HttpWebResponse and turns a JSON body into a typed object with
 * DataContractJsonSerializer. ParseResponse builds the wrapper and deserializes only when the
 * Content-Type contains application/json; otherwise responseObject stays null. Errors are recorded
 * in LastStatus as JsonParseError rather than thrown.
 */
using iPrint.Common.Net.Http;
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;

namespace iPrint.Common.Net.Rest
{
    internal class RESTResponse
    {
        HttpWebResponse _httpResponse;
        internal object responseObject;

        public RESTResponse(HttpWebResponse httpResponse)
        {
            _httpResponse = httpResponse;
        }

        internal static RESTResponse ParseResponse(HttpWebResponse httpWebResponse, Type responseType)
        {
            RESTResponse restResponse = new RESTResponse(httpWebResponse);

            if (httpWebResponse.ContentType.Contains("application/json") == true)
            {
                restResponse.JsonDeserialize(responseType);
            }

            return restResponse;
        }

        internal bool JsonDeserialize(Type responseType)
        {
            try
            {
                // The using block disposes the response stream, so the body can be read only once
                // per response.
                using (Stream serverStream = _httpResponse.GetResponseStream())
                {
                    DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(responseType);
                    responseObject = jsonSerializer.ReadObject(serverStream);

                    if (responseObject == null)
                    {
                        Logging.Logger.Error("JsonParse() : Unable to parse json. Response object is null.");
                        LastStatus.SetStatus(iStatus.JsonParseError);
                    }
                }
            }
            catch (System.Runtime.Serialization.SerializationException serializationEx)
            {
                Logging.Logger.Error(serializationEx,"JsonParse() : Serialization exception occured");
                LastStatus.SetStatus(iStatus.JsonParseError);
            }
            catch (Exception exJsonParse)
            {
                Logging.Logger.Error(exJsonParse, "JsonParse() : Exception occured");
                LastStatus.SetStatus(iStatus.JsonParseError);
            }

            // Reports success only while LastStatus still holds N_SUCCESS; each of the three
            // failure paths above changes it.
            return LastStatus.Result == iResult.N_SUCCESS;
        }

        /// <summary>
        /// Field initializers run before the constructor body wherever they sit in the class, so
        /// LastStatus exists before JsonDeserialize uses it.
        /// </summary>
        internal iReturnStatus LastStatus = new iReturnStatus();
    }
}
