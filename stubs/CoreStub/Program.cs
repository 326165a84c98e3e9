// Stand-in for the core insurance system's HTTP API, which can't be had here: it serves getEntity and
// getRenewalProposalDetails on 127.0.0.1:8053, computed from the proposals and policies in the data
// file given as its argument.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CoreStub
{
    public class Program
    {
        public static void Main(string[] args)
        {
            JArray records = JArray.Parse(File.ReadAllText(args[0]));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8053/");
            listener.Start();
            Console.WriteLine("Core system stand-in listening on http://127.0.0.1:8053/");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                JObject answer;
                if (path.EndsWith("/getEntity"))
                {
                    answer = getEntity(records, context.Request.QueryString);
                }
                else if (path.EndsWith("/getRenewalProposalDetails"))
                {
                    JObject record = find(records, "policyNumber", context.Request.QueryString["policyNumber"]);
                    answer = new JObject(new JProperty("renewedQuotes", record?["renewedQuotes"] ?? new JArray()));
                }
                else
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    continue;
                }

                byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static JObject find(JArray records, string key, string number)
        {
            return records.OfType<JObject>().FirstOrDefault(r => number != null && (string)r[key] == number);
        }

        private static JObject getEntity(JArray records, System.Collections.Specialized.NameValueCollection query)
        {
            string key = query["proposalNumber"] != null ? "proposalNumber" : "policyNumber";
            string number = query[key];
            JObject record = find(records, key, number);
            if (record == null)
            {
                return JObject.FromObject(new
                {
                    response = new
                    {
                        responseCode = "404",
                        responseMessage = "Not Found",
                        messages = new[] { new { messageDescription = key + " " + number + " not found" } }
                    }
                });
            }

            JObject entityDetails = new JObject();
            if (record["collectionDetail"] != null)
            {
                entityDetails["collectionDetail"] = record["collectionDetail"];
            }
            return new JObject(
                new JProperty("response", new JObject(new JProperty("responseCode", "200"), new JProperty("responseMessage", "Success"))),
                new JProperty("entityDetail", new JObject(new JProperty("entityDetails", entityDetails))));
        }
    }
}
