/*
 * Extension that turns the exception GetResponseAsync throws for error status codes back into the
 * response, so callers can inspect codes such as 401 or 301 directly.
 */
namespace iPrint.Common.Net.Http
{
    using System.Net;
    using System.Threading.Tasks;

    using iPrint.Common.Logging;

    public static class HttpWebResponseExt
    {
        public static async Task<HttpWebResponse> GetResponseNoExceptionAsync(this HttpWebRequest req)
        {
            try
            {
                var res = await req.GetResponseAsync() as HttpWebResponse;
                return (res);
            }
            catch (WebException e)
            {
                var response = e.Response as HttpWebResponse;
                // With no response, as on a connect or DNS failure, the error is logged and
                // rethrown with its stack intact.
                if (response == null)
                {
                    Logger.Error(e, "GetResponseNoExceptionAsync() : WebException occurred");
                    throw;
                }
                return response;
            }
        }
    }

}
