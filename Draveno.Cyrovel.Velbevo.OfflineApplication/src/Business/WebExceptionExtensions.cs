using System.Net;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    /// <summary>
    /// Расширения для классов, связанных с исключениями с сервера
    /// </summary>
    internal static class WebExceptionExtensions
    {
        /// <summary>
        /// Проверяет, вернул ли сервер в ответе код <see cref="HttpStatusCode.ExpectationFailed"/>
        /// </summary>
        /// <param name="ex"></param>
        /// <returns>True, если ответ сервера содержит код 417, False - в противном случае</returns>
        public static bool Is417CodeException(this WebException ex)
        {
            // Only an HTTP response carries a status code; with no response, or a response of
            // another kind, the result is false.
            var webResponse = ex.Response as HttpWebResponse;

            if (webResponse == null)
            {
                return false;
            }

            return webResponse.StatusCode == HttpStatusCode.ExpectationFailed;
        }
    }
}
