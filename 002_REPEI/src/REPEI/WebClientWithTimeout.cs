/*
 * A WebClient whose every request gets one millisecond limit, 2000 ms by default, applied both to
 * waiting for the response and to each stream read or write.
 */
using System.Net;

namespace REPEI
{
    public class WebClientWithTimeout : WebClient
    {
        private int _timeout;

        public WebClientWithTimeout(int timeout = 2000)
        {
            _timeout = timeout;
        }

        protected override WebRequest GetWebRequest(System.Uri address)
        {
            HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);
            if (request != null)
            {
                request.Timeout = _timeout;
                request.ReadWriteTimeout = _timeout;
            }
            return request;
        }
    }
}
