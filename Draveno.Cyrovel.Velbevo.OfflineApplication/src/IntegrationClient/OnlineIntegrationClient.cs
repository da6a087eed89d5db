/*
 * Talks to the TOGS server over plain HTTP requests. Each interface method builds an operation
 * path, and Call sends it as a GET, or as a POST when there is a body. Call reads the whole
 * response into a byte array, and Read<T> deserializes XML replies with XmlSerializer. The Basic
 * authorization header is computed once in SetCredentials. It is attached only when the client was
 * created as secure and credentials have been set, so calls made before SetCredentials go out
 * without it. A proxy is built anew from the settings for every request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.OnlineIntegrationService;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.PublicOnlineIntegrationService;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient
{
    /// <summary>
    /// Клиент сервера ТОГС по HTTP: операция - адрес "{url}/{операция}", данные - XML или двоичное тело.
    /// Отказ сервера приходит кодом 500 с текстом причины и поднимается как <see cref="ApplicationException"/>;
    /// ошибки связи остаются <see cref="WebException"/>.
    /// </summary>
    public class OnlineIntegrationClient : IOnlineIntegration
    {
        private readonly string _url;
        private readonly ProxySettings _proxy;
        private readonly TimeSpan _timeout;
        private readonly bool _secure;
        /// <summary>
        /// This field is null until SetCredentials is called.
        /// </summary>
        private string _authorization;

        /// <param name="url">Адрес сервиса.</param>
        /// <param name="proxy">Настройки прокси (null - без прокси).</param>
        /// <param name="timeout">Время ожидания ответа (не больше нуля - по умолчанию).</param>
        /// <param name="secure">Передавать имя и пароль пользователя.</param>
        public OnlineIntegrationClient(string url, ProxySettings proxy, TimeSpan timeout, bool secure)
        {
            _url = url.TrimEnd('/');
            _proxy = proxy;
            _timeout = timeout;
            _secure = secure;
        }

        public void SetCredentials(string login, string password)
        {
            // For example, login "a" and password "b" become "a:b", which encodes to "Basic YTpi".
            // A colon inside the login would split differently on the server side.
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password));
        }

        public ApplicationVersionInfo GetActualVersion()
        {
            return Read<ApplicationVersionInfo>(Call("GetActualVersion", null));
        }

        public TemplateInfo[] GetTemplatesInfo(TemplatesToGetMode mode, string okpo)
        {
            // The mode is written by its enum member name. A null okpo is sent as an empty value,
            // and other values are URL-escaped.
            return Read<TemplateInfo[]>(Call("GetTemplatesInfo?mode=" + mode + "&okpo=" + Uri.EscapeDataString(okpo ?? String.Empty), null));
        }

        public byte[] GetTemplateBody(Guid objectId)
        {
            // The "N" format gives 32 hex digits without hyphens or braces.
            return Call("GetTemplateBody?id=" + objectId.ToString("N"), null);
        }

        public UploadedReportInfo[] UploadReports(byte[] package)
        {
            return Read<UploadedReportInfo[]>(Call("UploadReports", package));
        }

        public NotificationProperties[] GetNotificationsProperties(List<ReportIdentification> reports)
        {
            var body = new MemoryStream();
            // XmlSerializer writes the array with its default root element,
            // ArrayOfReportIdentification. The non-null body makes Call send a POST.
            new XmlSerializer(typeof(ReportIdentification[])).Serialize(body, reports.ToArray());
            return Read<NotificationProperties[]>(Call("GetNotificationsProperties", body.ToArray()));
        }

        public byte[] GetNotification(string id)
        {
            return Call("GetNotification?id=" + Uri.EscapeDataString(id), null);
        }

        /// <summary>
        /// Nothing is held between calls; each request's response is disposed inside Call.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Выполняет операцию: GET без тела, POST с телом.
        /// </summary>
        private byte[] Call(string operation, byte[] body)
        {
            var request = (HttpWebRequest)WebRequest.Create(_url + "/" + operation);
            // A zero or negative timeout leaves the HttpWebRequest defaults. Otherwise the same
            // limit applies to the connection and to stream reads and writes; for example, 5
            // minutes becomes 300000 ms.
            if (_timeout > TimeSpan.Zero)
            {
                request.Timeout = request.ReadWriteTimeout = (int)_timeout.TotalMilliseconds;
            }
            // A null proxy makes the request connect directly instead of through the system proxy.
            request.Proxy = CreateProxy();
            if (_secure && _authorization != null)
            {
                request.Headers[HttpRequestHeader.Authorization] = _authorization;
            }
            if (body != null)
            {
                // ContentLength has to be set before GetRequestStream. The whole body is written
                // before GetResponse is called.
                request.Method = "POST";
                request.ContentType = "application/octet-stream";
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }

            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    return ReadAll(response);
                }
            }
            catch (WebException ex)
            {
                // Only an HTTP 500 that has a response body becomes ApplicationException.
                // Timeouts, connection failures and other status codes are rethrown unchanged.
                var response = ex.Response as HttpWebResponse;
                if (response == null || response.StatusCode != HttpStatusCode.InternalServerError)
                {
                    throw;
                }
                using (response)
                {
                    // The server's explanation is decoded as UTF-8 text, and the WebException is
                    // kept as the inner exception.
                    throw new ApplicationException(Encoding.UTF8.GetString(ReadAll(response)), ex);
                }
            }
        }

        private IWebProxy CreateProxy()
        {
            // No proxy is used when no settings were given, or when the default proxy is off and
            // no URL is set.
            if (_proxy == null || (!_proxy.UseDefaultProxy && String.IsNullOrEmpty(_proxy.ProxyUrl)))
            {
                return null;
            }
            IWebProxy proxy = _proxy.UseDefaultProxy ? WebRequest.DefaultWebProxy : new WebProxy(_proxy.ProxyUrl);
            // Default credentials take precedence over a user name. With neither, the proxy gets
            // no credentials from this code.
            if (_proxy.UseDefaultCredentials)
            {
                proxy.Credentials = CredentialCache.DefaultCredentials;
            }
            else if (!String.IsNullOrEmpty(_proxy.UserName))
            {
                proxy.Credentials = new NetworkCredential(_proxy.UserName, _proxy.UserPwd);
            }
            return proxy;
        }

        private static byte[] ReadAll(WebResponse response)
        {
            using (Stream stream = response.GetResponseStream())
            using (var result = new MemoryStream())
            {
                // The whole response is buffered in memory, so large templates or notifications
                // are held in full.
                stream.CopyTo(result);
                return result.ToArray();
            }
        }

        private static T Read<T>(byte[] xml)
        {
            // An empty or malformed reply makes Deserialize throw InvalidOperationException.
            return (T)new XmlSerializer(typeof(T)).Deserialize(new MemoryStream(xml));
        }
    }
}
