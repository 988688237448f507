/*
 * Lets callers treat HTTP error statuses as ordinary responses. A WebException that carries an
 * HttpWebResponse, such as a 401 or 404, is returned as the response. Only failures with no
 * response, such as connection errors, are logged and rethrown.
 */
using iPrint.Common.Logging;
using System.Net;
using System.Threading.Tasks;

namespace iPrint.Common.Net.Http
{
    public static class HttpWebResponseExt
    {
        public static async Task<HttpWebResponse> GetResponseNoExceptionAsync(this HttpWebRequest req)
        {
            try
            {
                return (await req.GetResponseAsync()) as HttpWebResponse;
            }
            catch (WebException ex)
            {
                var resp = ex.Response as HttpWebResponse;
                if (resp == null)
                {
                    Logger.Error(ex, $"GetResponseNoExceptionAsync() : WebException occurred");
                    throw;
                }
                else
                {
                    return resp;
                }
            }
        }
    }
}
