using System;
using System.Net;
using System.Text;

namespace PaymentStatus
{
    /// <summary>
    /// HTTP calls to the core insurance system.
    /// </summary>
    public class APIRequest
    {
        /// <summary>
        /// GETs url and puts the body into response; on failure response is left as it was.
        /// </summary>
        public void callApiGet(string url, ref string response)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    response = client.DownloadString(url);
                }
            }
            catch (WebException)
            {
            }
        }
    }
}
