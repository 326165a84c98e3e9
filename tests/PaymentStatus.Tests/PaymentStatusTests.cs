using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Script.Serialization;
using MySqlConnector;
using Xunit;

namespace PaymentStatus.Tests
{
    /// <summary>
    /// Runs against the service started by ./run.sh (nginx on 8080, core-system stand-in on 8053,
    /// MariaDB on 3306) with the stand-in's data from stubs/CoreStub/data.json.
    /// </summary>
    public class PaymentStatusTests
    {
        private const string Url = "http://127.0.0.1:8080/Service1.svc/Payment_Status";
        /// <summary>
        /// Connects straight to the log database so the test can read the TPA_ServiceLog rows the
        /// service writes.
        /// </summary>
        private const string LogDb = "Server=127.0.0.1;Port=3306;Database=paymentstatus;Uid=paymentstatus;Pwd=paymentstatus";
        // The first collection detail of proposal PR1001, the renewal child of policy PO3001.
        private const string PaidCollection = "CHEQUE|TXN55001|CHQ000123|2026-11-02|15400.00|BRANCH|15400.00|RCPT9001|0.00";

        private static Flag_Res post(string businessType, string inputType, string inputNumber)
        {
            Flag_Req request = new Flag_Req { businessType = businessType, inputType = inputType, inputNumber = inputNumber };
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                string body = client.UploadString(Url, new JavaScriptSerializer().Serialize(request));
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // The reply body is a JSON string whose content is itself JSON, so it is
                // deserialized twice: first to that string, then into Flag_Res.
                return serializer.Deserialize<Flag_Res>(serializer.Deserialize<string>(body));
            }
        }

        /// <summary>
        /// Joins the nine collection fields with '|' in CollectionDetail's order, so one compare
        /// checks them all; null fields join as empty, so a reply with none set gives eight bars,
        /// "||||||||".
        /// </summary>
        private static string collection(Flag_Res res)
        {
            return string.Join("|", res.collectionMode, res.transactionReferenceNumber, res.instrumentNumber, res.collectionDate,
                res.collectionAmount, res.collectionSource, res.instrumentAmount, res.receiptNumber, res.premiumToCollect);
        }

        /// <summary>
        /// Each row breaks one rule: a blank number, an unknown business type, an unknown input
        /// type, and Q with RN, which allows only P. All give 501, the row's message and an empty
        /// isPaymentDone.
        /// </summary>
        [Theory]
        [InlineData("NB", "Q", " ", "Invalid value for input number!, expected values are policy or proposal number")]
        [InlineData("XX", "P", "PO2001", "Invalid value for Business type! Expected values are NB or RN")]
        [InlineData("NB", "R", "PO2001", "Invalid value for inputType! Expected values are P or Q")]
        [InlineData("RN", "Q", "PR1001", "Invalid value for inputType! Expected value for renewal is P")]
        public void Invalid_input_answers_501_with_its_message(string businessType, string inputType, string inputNumber, string message)
        {
            Flag_Res res = post(businessType, inputType, inputNumber);

            Assert.Equal("501", res.responseCode);
            Assert.Equal(message, res.messageDescription);
            Assert.Equal("", res.isPaymentDone);
        }

        /// <summary>
        /// NB with Q looks the number up as a proposal and reports its first collection detail.
        /// </summary>
        [Fact]
        public void NB_paid_proposal_answers_YES_with_first_collection_detail()
        {
            Flag_Res res = post("NB", "Q", "PR1001");

            Assert.Equal("YES", res.isPaymentDone);
            Assert.Equal("PR1001", res.inputNumber);
            Assert.Equal(PaidCollection, collection(res));
            Assert.Equal("200", res.responseCode);
            Assert.Equal("Success", res.messageDescription);
        }

        /// <summary>
        /// An unpaid policy is still a success (200), but every collection field is left unset.
        /// </summary>
        [Fact]
        public void NB_unpaid_policy_answers_NO_with_empty_collection()
        {
            Flag_Res res = post("NB", "P", "PO2001");

            Assert.Equal("NO", res.isPaymentDone);
            Assert.Equal("||||||||", collection(res));
            Assert.Equal("200", res.responseCode);
        }

        /// <summary>
        /// The core system's 404 code and message pass through unchanged, and isPaymentDone stays
        /// empty rather than NO.
        /// </summary>
        [Fact]
        public void NB_unknown_policy_passes_core_code_and_message_through()
        {
            Flag_Res res = post("NB", "P", "PO9999");

            Assert.Equal("", res.isPaymentDone);
            Assert.Equal("404", res.responseCode);
            Assert.Equal("policyNumber PO9999 not found", res.messageDescription);
        }

        /// <summary>
        /// Only checks that the error text names collectionDetail, not its exact wording.
        /// </summary>
        [Fact]
        public void NB_malformed_core_answer_is_501_with_the_error()
        {
            Flag_Res res = post("NB", "P", "PO5001");

            Assert.Equal("", res.isPaymentDone);
            Assert.Equal("501", res.responseCode);
            Assert.Contains("collectionDetail", res.messageDescription);
        }

        /// <summary>
        /// inputNumber echoes the parent policy PO3001, while the collection detail comes from its
        /// renewal child PR1001.
        /// </summary>
        [Fact]
        public void RN_renewed_policy_answers_YES_with_child_collection_detail()
        {
            Flag_Res res = post("RN", "P", "PO3001");

            Assert.Equal("YES", res.isPaymentDone);
            Assert.Equal("PO3001", res.inputNumber);
            Assert.Equal(PaidCollection, collection(res));
            Assert.Equal("200", res.responseCode);
        }

        /// <summary>
        /// Unlike invalid input, this 501 comes with isPaymentDone NO.
        /// </summary>
        [Fact]
        public void RN_policy_without_renewal_answers_501()
        {
            Flag_Res res = post("RN", "P", "PO4001");

            Assert.Equal("NO", res.isPaymentDone);
            Assert.Equal("501", res.responseCode);
            Assert.Equal("No renewal proposals found", res.messageDescription);
        }

        /// <summary>
        /// Called directly: the Message gives the description, the Response gives the code, and the
        /// answer is always NO.
        /// </summary>
        [Fact]
        public void ReturnRespObj_answers_NO_with_core_code_and_message()
        {
            Flag_Res res = new Service1().returnRespObj(new Message { messageDescription = "Policy lapsed" }, new Response { responseCode = "412" });

            Assert.Equal("NO", res.isPaymentDone);
            Assert.Equal("412", res.responseCode);
            Assert.Equal("Policy lapsed", res.messageDescription);
        }

        [Fact]
        public void Request_and_core_call_are_logged()
        {
            // The Ticks suffix makes the number unique to this run, so the query below finds only
            // this run's rows; the core system does not know it and answers 404.
            string number = "LOG" + DateTime.Now.Ticks;
            post("NB", "P", number);

            List<string[]> rows = new List<string[]>();
            using (MySqlConnection connection = new MySqlConnection(LogDb))
            {
                connection.Open();
                // The '%' on both sides of the parameter matches the number anywhere in the URI or
                // the request body; ORDER BY Id returns the rows in the order they were written.
                MySqlCommand cmd = new MySqlCommand("SELECT RequestUri, RequestMessage, ResMessage FROM TPA_ServiceLog WHERE RequestUri LIKE @number OR RequestMessage LIKE @number ORDER BY Id", connection);
                cmd.Parameters.AddWithValue("@number", "%" + number + "%");
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(new string[] { reader.GetString(0), reader.GetString(1), reader.GetString(2) });
                    }
                }
            }

            // Exactly two rows: first the incoming request with its 404 reply, then the outgoing
            // getEntity call with the core system's not-found message.
            Assert.Equal(2, rows.Count);
            Assert.Equal(Url, rows[0][0]);
            Assert.Contains("\"inputNumber\":\"" + number + "\"", rows[0][1]);
            Assert.Contains("\"responseCode\":\"404\"", rows[0][2]);
            Assert.EndsWith("/getEntity?policyNumber=" + number, rows[1][0]);
            Assert.Contains("policyNumber " + number + " not found", rows[1][2]);
        }
    }
}
