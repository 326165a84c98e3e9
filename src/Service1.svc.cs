/*
 * Answers a JSON payment-status request by looking up a proposal or policy in a remote
 * underwriting service and reporting whether a premium collection is on record. Flag_Service
 * checks inputNumber, businessType and inputType. For NB it calls getEntity directly. For RN it
 * calls getRenewalProposalDetails, then calls getEntity on the first renewed quote. It maps the
 * first collectionDetail entry into a Flag_Res. The inbound request is logged first through DAL
 * stored procedures, and that row is updated with the reply. Each outbound call gets its own log
 * row holding its URI and raw response. Every exit returns flagRes serialized by
 * JavaScriptSerializer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using System.Web;
using System.Net.Security;
using System.Configuration;

namespace PaymentStatus
{
    /// <summary>
    /// Has no fields: every call builds its own DAL, APIRequest and parameter table, so concurrent
    /// requests share no state inside this class.
    /// </summary>
    public class Service1 : IService1
    {

        /// <summary>
        /// Works in a fixed order. It logs the request, rejects a blank inputNumber, branches on
        /// businessType and then inputType, fetches and logs the remote answer, and maps it. Every
        /// validation failure, empty remote body or missing renewal proposal returns early with
        /// responseCode 501. A non-200 getEntity answer passes its own code through. The YES paths
        /// and the catch fall through to the final return after writing their log update.
        /// </summary>
        public string Flag_Service(Flag_Req request)
        {

            // A missing baseEndPoint setting reads as null, which concatenates as empty and leaves
            // only the path. Each URL ends with its query key, so the escaped number is appended
            // directly.
            string baseEndPoint_getEntityByProposal = ConfigurationManager.AppSettings["baseEndPoint"] + "/BaNCSServicesHL/api/UnderwritingServices/HealthMember/13.0/getEntity?proposalNumber=";
            string baseEndPoint_getEntityByPolicy = ConfigurationManager.AppSettings["baseEndPoint"] + "/BaNCSServicesHL/api/UnderwritingServices/HealthMember/13.0/getEntity?policyNumber=";


           // Only the renewal path uses this endpoint. Its answer supplies the number for a second
           // getEntity lookup.
           string baseEndPoint_getRenewalProposalDetails = ConfigurationManager.AppSettings["baseEndPoint"] + "/BaNCSServicesHL/api/UnderwritingServices/HealthMember/13.0/getRenewalProposalDetails?policyNumber=";
            

            // response1 carries the getEntity body on both business paths, including the second
            // lookup on a renewal; response2 carries only the renewal-details body. Both start
            // empty, and the empty checks below treat that as no answer.
            string response1 = string.Empty;
            string response2 = string.Empty;
            string responsePost = string.Empty;

            APIRequest callRequest = new APIRequest();

            // One parameter table is reused for every stored-procedure call in this request.
            Hashtable sqlparams = new Hashtable();
            DAL dal = new DAL();
            // flagRes is the single reply object. Each exit path assigns the same thirteen fields,
            // so no value set on one path survives into a reply from another.
            Flag_Res flagRes = new Flag_Res();

            // Filled from the remote answer and reused for both success and failure replies.
            string messageDescription = string.Empty;

            // Each object created here is replaced by a deserialized result or a list element
            // before it is read, so these initial instances never reach the reply.
            GetRenewalProposalDetails_Resp ResObj_renewalDetails = new GetRenewalProposalDetails_Resp();
            RenewedQuote renewedQuoteObj = new RenewedQuote();
            List<RenewedQuote> RenewedQuotes = new List<RenewedQuote>();

            GetEntity_Resp responseObject = new GetEntity_Resp();
            List<Message> Objs = new List<Message>();
            Message firstObj = new Message();
            EntityDetail result = new EntityDetail();
            EntityDetails result1 = new EntityDetails();
            CollectionDetail collectionDetailsObj = new CollectionDetail();
            List<CollectionDetail> result2 = new List<CollectionDetail>();

            // Any exception ends in the catch, which answers 501 with the exception's message and
            // writes that answer to the inbound log row.
            int id = 0;
            // If logging the request throws, id is still 0, and the catch then attempts its update
            // with @Id 0.
            try
            {
                // Hashtable.Add throws ArgumentException on a duplicate key, so every
                // stored-procedure call starts by clearing the shared table.
                sqlparams.Clear();
                // Logs the address the incoming message was sent to, read from the WCF message
                // headers. Outside a live service call OperationContext.Current is null, so this
                // line throws and the catch answers.
                sqlparams.Add("@RequestUri", OperationContext.Current.IncomingMessageHeaders.To.ToString());
                // The whole request is serialized before any validation, so rejected requests are
                // also logged as received.
                sqlparams.Add("@RequestMessage", new JavaScriptSerializer().Serialize(request));
                // The returned id names the inbound log row. Every later SP_UpdateLogs call that
                // records the reply passes it as @Id.
                id = dal.execute_sprc_with_return("sp_TPA_InsertServiceLog", sqlparams);

                // A whitespace-only number trims to empty and is rejected like null. A null
                // request makes this read throw, which the catch answers.
                if (request.inputNumber == null || request.inputNumber.Trim()=="")
                {
                    flagRes.isPaymentDone = "";
                    flagRes.inputNumber = "";
                    flagRes.collectionMode = "";
                    flagRes.transactionReferenceNumber = "";
                    flagRes.instrumentNumber = "";
                    flagRes.collectionDate = "";
                    flagRes.collectionAmount = "";
                    flagRes.collectionSource = "";
                    flagRes.instrumentAmount = "";
                    flagRes.receiptNumber = "";
                    flagRes.premiumToCollect = "";
                    flagRes.responseCode = "501";
                    // inputNumber is checked before businessType, so a blank number is reported
                    // even when the other fields are also invalid.
                    flagRes.messageDescription = "Invalid value for input number!, expected values are policy or proposal number";

                    sqlparams.Clear();
                    sqlparams.Add("@Id", id);
                    sqlparams.Add("@ResMessage", new JavaScriptSerializer().Serialize(flagRes));
                    // The reply is logged against the inbound row before returning. Each exit
                    // repeats this update-then-return pair.
                    dal.execute_sprc("SP_UpdateLogs", sqlparams);

                    // Returns at once, so a blank number never causes a remote call.
                    return new JavaScriptSerializer().Serialize(flagRes);
                }

                // businessType and inputType are compared trimmed and case-insensitively, so " nb
                // " matches "NB". A null value reads as "" and is answered as invalid.
                if ((request.businessType ?? "").Trim().Equals("NB", StringComparison.OrdinalIgnoreCase))
                {
                    // inputType is read only once businessType is NB. Q selects a lookup by
                    // proposal number and P a lookup by policy number.
                    if ((request.inputType ?? "").Trim().Equals("Q", StringComparison.OrdinalIgnoreCase))
                    {
                        // The number is trimmed and percent-encoded before it joins the query
                        // string, so "AB 12/3 " is sent as AB%2012%2F3.
                        string api_url = baseEndPoint_getEntityByProposal + Uri.EscapeDataString(request.inputNumber.Trim());

                        // The body comes back through the ref argument. The empty check after this
                        // branch covers a call that leaves response1 empty.
                        callRequest.callApiGet(api_url, ref response1);

                        // Each outbound call gets its own log row: it is inserted with the called
                        // URI, then updated with the raw response body under the id that insert
                        // returned.
                        sqlparams.Clear();
                        sqlparams.Add("@RequestUri", baseEndPoint_getEntityByProposal + request.inputNumber.Trim());
                        sqlparams.Add("@RequestMessage", responsePost);
                        // id1 is used only for this outbound row, and the inbound row keeps id.
                        int id1 = dal.execute_sprc_with_return("sp_TPA_InsertServiceLog", sqlparams);

                        sqlparams.Clear();
                        sqlparams.Add("@Id", id1);
                        sqlparams.Add("@ResMessage", response1);
                        dal.execute_sprc("SP_UpdateLogs", sqlparams);
                    }
                    else if ((request.inputType ?? "").Trim().Equals("P", StringComparison.OrdinalIgnoreCase))
                    {
                        // The same lookup as the Q branch, keyed by policy number instead of
                        // proposal number.
                        string api_url = baseEndPoint_getEntityByPolicy + Uri.EscapeDataString(request.inputNumber.Trim());

                        callRequest.callApiGet(api_url, ref response1);

                        sqlparams.Clear();
                        sqlparams.Add("@RequestUri", baseEndPoint_getEntityByPolicy + request.inputNumber.Trim());
                        sqlparams.Add("@RequestMessage", responsePost);
                        int id2 = dal.execute_sprc_with_return("sp_TPA_InsertServiceLog", sqlparams);

                        sqlparams.Clear();
                        sqlparams.Add("@Id", id2);
                        sqlparams.Add("@ResMessage", response1);
                        dal.execute_sprc("SP_UpdateLogs", sqlparams);
                    }
                    else
                    {
                        // An unrecognized inputType is rejected before any remote call, and
                        // inputNumber is echoed as received, untrimmed.
                        flagRes.isPaymentDone = "";
                        flagRes.inputNumber = request.inputNumber;
                        flagRes.collectionMode = "";
                        flagRes.transactionReferenceNumber = "";
                        flagRes.instrumentNumber = "";
                        flagRes.collectionDate = "";
                        flagRes.collectionAmount = "";
                        flagRes.collectionSource = "";
                        flagRes.instrumentAmount = "";
                        flagRes.receiptNumber = "";
                        flagRes.premiumToCollect = "";
                        flagRes.responseCode = "501";
                        flagRes.messageDescription = "Invalid value for inputType! Expected values are P or Q";

                        sqlparams.Clear();
                        sqlparams.Add("@Id", id);
                        sqlparams.Add("@ResMessage", new JavaScriptSerializer().Serialize(flagRes));
                        dal.execute_sprc("SP_UpdateLogs", sqlparams);
                        return new JavaScriptSerializer().Serialize(flagRes);
                    }


                    // Reached only after a Q or P lookup, since every other inputType has already
                    // returned.
                    if (response1 == null || response1 == "")
                    {
                        flagRes.isPaymentDone = "";
                        flagRes.inputNumber = request.inputNumber;
                        flagRes.collectionMode = "";
                        flagRes.transactionReferenceNumber = "";
                        flagRes.instrumentNumber = "";
                        flagRes.collectionDate = "";
                        flagRes.collectionAmount = "";
                        flagRes.collectionSource = "";
                        flagRes.instrumentAmount = "";
                        flagRes.receiptNumber = "";
                        flagRes.premiumToCollect = "";
                        flagRes.responseCode = "501";
                        flagRes.messageDescription = "Response not received from getEntity";

                        sqlparams.Clear();
                        sqlparams.Add("@Id", id);
                        sqlparams.Add("@ResMessage", new JavaScriptSerializer().Serialize(flagRes));
                        dal.execute_sprc("SP_UpdateLogs", sqlparams);

                        return new JavaScriptSerializer().Serialize(flagRes);
                    }
                    else
                    {
                        // Invalid JSON makes JsonConvert throw, and a body without a response
                        // object makes the reads below throw. Both end in the catch, with the
                        // exception text as messageDescription.
                        responseObject = JsonConvert.DeserializeObject<GetEntity_Resp>(response1);

                        // When messages holds an entry, the first entry's text wins over
                        // responseMessage.
                        Objs = responseObject.response.messages;
                        if (Objs != null && Objs.Count > 0)
                        {
                            firstObj = Objs[0];
                            messageDescription = firstObj.messageDescription;
                        }
                        else
                        {
                            messageDescription = responseObject.response.responseMessage;
                        }

                        // The code is compared through its string form, so only a value that
                        // prints exactly as 200 counts as success. Any other code is copied into
                        // the reply as it came.
                        if (responseObject.response.responseCode.ToString() != "200")
                        {
                            // On the new-business path a failed lookup leaves isPaymentDone empty
                            // rather than NO.
                            flagRes.isPaymentDone = "";
                            flagRes.inputNumber = request.inputNumber;
                            flagRes.collectionMode = "";
                            flagRes.transactionReferenceNumber = "";
                            flagRes.instrumentNumber = "";
                            flagRes.collectionDate = "";
                            flagRes.collectionAmount = "";
                            flagRes.collectionSource = "";
                            flagRes.instrumentAmount = "";
                            flagRes.receiptNumber = "";
                            flagRes.premiumToCollect = "";
                            flagRes.responseCode = responseObject.response.responseCode;
                            flagRes.messageDescription = messageDescription;

                            sqlparams.Clear();
                            sqlparams.Add("@Id", id);
                            sqlparams.Add("@ResMessage", new JavaScriptSerializer().Serialize(flagRes));
                            dal.execute_sprc("SP_UpdateLogs", sqlparams);

                            return new JavaScriptSerializer().Serialize(flagRes);
                        }
                        else
                        {
                            // A 200 answer must carry entityDetail and entityDetails. If either is
                            // null, the next read throws into the catch.
                            result = responseObject.entityDetail;
                            result1 = result.entityDetails;
                            result2 = result1.collectionDetail;
                            // A missing or empty collectionDetail on a 200 response means the
                            // premium is not yet collected, so isPaymentDone is "NO" with no
                            // collection fields.
                            if(result2==null || result2.Count==0)
                            {
                                flagRes.isPaymentDone = "NO";
                                flagRes.inputNumber = request.inputNumber;
                                flagRes.collectionMode = "";
                                flagRes.transactionReferenceNumber = "";
                                flagRes.instrumentNumber = "";
                                flagRes.collectionDate = "";
                                flagRes.collectionAmount = "";
                                flagRes.collectionSource = "";
                                flagRes.instrumentAmount = "";
                                flagRes.receiptNumber = "";
                                flagRes.premiumToCollect = "";
                                flagRes.responseCode = responseObject.response.responseCode;
                                flagRes.messageDescription = messageDescription;

                                sqlparams.Clear();
                                sqlparams.Add("@Id", id);
                                sqlparams.Add("@ResMessage", new JavaScriptSerializer().Serialize(flagRes));
                                dal.execute_sprc("SP_UpdateLogs", sqlparams);

                                return new JavaScriptSerializer().Serialize(flagRes);
                            }
                            else
                            {
                                // Only the first collection entry is reported. With two entries,
                                // the second is ignored.
                                collectionDetailsObj = result2[0];

                                // YES rests only on a collection entry existing. The amounts and
                                // dates are copied as received and are not checked.
                                flagRes.isPaymentDone = "YES";
                                flagRes.inputNumber = request.inputNumber;
                                flagRes.collectionMode = collectionDetailsObj.collectionMode;
                                flagRes.transactionReferenceNumber = collectionDetailsObj.transactionReferenceNumber;
                                flagRes.instrumentNumber = collectionDetailsObj.instrumentNumber;
                                flagRes.collectionDate = collectionDetailsObj.collectionDate;
                                flagRes.collectionAmount = collectionDetailsObj.collectionAmount;
                                flagRes.collectionSource = collectionDetailsObj.collectionSource;
                                flagRes.instrumentAmount = collectionDetailsObj.instrumentAmount;
                                flagRes.receiptNumber = collectionDetailsObj.receiptNumber;
                                flagRes.premiumToCollect = collectionDetailsObj.premiumToCollect;
                                flagRes.responseCode = responseObject.response.responseCode;
                                flagRes.messageDescription = messageDescription;

                                // This path does not return here. It falls through to the common
                                // return after the try, which serializes the same flagRes.
                                sqlparams.Clear();
                                sqlparams.Add("@Id", id);
                                sqlparams.Add("@ResMessage", new JavaScriptSerializer().Serialize(flagRes));
                                dal.execute_sprc("SP_UpdateLogs", sqlparams);
                            }

                        }

                    }

                }
                else if ((request.businessType ?? "").Trim().Equals("RN", StringComparison.OrdinalIgnoreCase))
                {
                    if ((request.inputType ?? "").Trim().Equals("P", StringComparison.OrdinalIgnoreCase))
                    {
                        // Renewals are looked up by policy number only. The returned renewed quote
                        // then supplies the number for the getEntity lookup.
                        string api_url = baseEndPoint_getRenewalProposalDetails + Uri.EscapeDataString(request.inputNumber.Trim());
                        // The renewal-details body arrives in response2, kept apart from
                        // response1, which the later getEntity lookup fills.
                        callRequest.callApiGet(api_url, ref response2);
                        sqlparams.Clear();
                        sqlparams.Add("@RequestUri", baseEndPoint_getRenewalProposalDetails + request.inputNumber.Trim());
                        sqlparams.Add("@RequestMessage", responsePost);
                        int id3 = dal.execute_sprc_with_return("sp_TPA_InsertServiceLog", sqlparams);

                        sqlparams.Clear();
                        sqlparams.Add("@Id", id3);
                        sqlparams.Add("@ResMessage", response2);
                        dal.execute_sprc("SP_UpdateLogs", sqlparams);
                    }
                    else
                    {
                        // Q and any other inputType are rejected for renewals before any remote
                        // call.
                        flagRes.isPaymentDone = "";
                        flagRes.inputNumber = request.inputNumber;
                        flagRes.collectionMode = "";
                        flagRes.transactionReferenceNumber = "";
                        flagRes.instrumentNumber = "";
                        flagRes.collectionDate = "";
                        flagRes.collectionAmount = "";
                        flagRes.collectionSource = "";
                        flagRes.instrumentAmount = "";
                        flagRes.receiptNumber = "";
                        flagRes.premiumToCollect = "";
                        flagRes.responseCode = "501";
                        flagRes.messageDescription = "Invalid value for inputType! Expected value for renewal is P";

                        sqlparams.Clear();
                        sqlparams.Add("@Id", id);
                        sqlparams.Add("@ResMessage", new JavaScriptSerializer().Serialize(flagRes));
                        dal.execute_sprc("SP_UpdateLogs", sqlparams);
                        return new JavaScriptSerializer().Serialize(flagRes);
                    }

                    // An empty renewal-details body ends the request here, before any getEntity
                    // call.
                    if (response2 == null || response2 == "")
                    {
                        flagRes.isPaymentDone = "";
                        flagRes.inputNumber = request.inputNumber;
                        flagRes.collectionMode = "";
                        flagRes.transactionReferenceNumber = "";
                        flagRes.instrumentNumber = "";
                        flagRes.collectionDate = "";
                        flagRes.collectionAmount = "";
                        flagRes.collectionSource = "";
                        flagRes.instrumentAmount = "";
                        flagRes.receiptNumber = "";
                        flagRes.premiumToCollect = "";
                        flagRes.responseCode = "501";
                        flagRes.messageDescription = "Response not received from getRenewalProposalDetails";

                        sqlparams.Clear();
                        sqlparams.Add("@Id", id);
                        sqlparams.Add("@ResMessage", new JavaScriptSerializer().Serialize(flagRes));
                        dal.execute_sprc("SP_UpdateLogs", sqlparams);

                        return new JavaScriptSerializer().Serialize(flagRes);
                    }
                    else
                    {
                        // Invalid JSON here also ends in the catch.
                        ResObj_renewalDetails = JsonConvert.DeserializeObject<GetRenewalProposalDetails_Resp>(response2);

                        // A null or empty renewedQuotes list leaves no child number to look up.
                        if (ResObj_renewalDetails.renewedQuotes == null || ResObj_renewalDetails.renewedQuotes.Count == 0)
                        {
                            // A missing renewed quote reports NO together with responseCode 501.
                            // An empty collection list instead keeps the remote code.
                            flagRes.isPaymentDone = "NO";
                            flagRes.inputNumber = request.inputNumber;
                            flagRes.collectionMode = "";
                            flagRes.transactionReferenceNumber = "";
                            flagRes.instrumentNumber = "";
                            flagRes.collectionDate = "";
                            flagRes.collectionAmount = "";
                            flagRes.collectionSource = "";
                            flagRes.instrumentAmount = "";
                            flagRes.receiptNumber = "";
                            flagRes.premiumToCollect = "";
                            flagRes.responseCode = "501";
                            flagRes.messageDescription = "No renewal proposals found";

                            sqlparams.Clear();
                            sqlparams.Add("@Id", id);
                            sqlparams.Add("@ResMessage", new JavaScriptSerializer().Serialize(flagRes));
                            dal.execute_sprc("SP_UpdateLogs", sqlparams);

                            return new JavaScriptSerializer().Serialize(flagRes);
                        }

                        RenewedQuotes = ResObj_renewalDetails.renewedQuotes;
                        // Only the first renewed quote is used.
                        renewedQuoteObj = RenewedQuotes[0];

                        // A child policy number wins over a child proposal number. When both are
                        // null, no lookup is made, response1 stays empty, and the reply below says
                        // getEntity gave no response.
                        if (renewedQuoteObj.childPolicyNumber!=null)
                        {
                            //Policy

                            string api_url = baseEndPoint_getEntityByPolicy + Uri.EscapeDataString(renewedQuoteObj.childPolicyNumber.Trim());
                            // The child number is trimmed and escaped the same way as a number
                            // supplied by the caller.
                            callRequest.callApiGet(api_url, ref response1);
                            sqlparams.Clear();
                            // Unlike the new-business branches, this log row records the escaped
                            // URL that was actually called.
                            sqlparams.Add("@RequestUri", api_url);
                            sqlparams.Add("@RequestMessage", responsePost);
                            int id4 = dal.execute_sprc_with_return("sp_TPA_InsertServiceLog", sqlparams);

                            sqlparams.Clear();
                            sqlparams.Add("@Id", id4);
                            sqlparams.Add("@ResMessage", response1);
                            dal.execute_sprc("SP_UpdateLogs", sqlparams);

                        }
                        else if(renewedQuoteObj.childProposalNumber!=null)
                        {
                            //Proposal

                            string api_url = baseEndPoint_getEntityByProposal + Uri.EscapeDataString(renewedQuoteObj.childProposalNumber.Trim());
                            callRequest.callApiGet(api_url, ref response1);
                            sqlparams.Clear();
                            sqlparams.Add("@RequestUri", api_url);
                            sqlparams.Add("@RequestMessage", responsePost);
                            int id5 = dal.execute_sprc_with_return("sp_TPA_InsertServiceLog", sqlparams);

                            sqlparams.Clear();
                            sqlparams.Add("@Id", id5);
                            sqlparams.Add("@ResMessage", response1);
                            dal.execute_sprc("SP_UpdateLogs", sqlparams);
                        }

                        if (response1 == null || response1 == "")
                        {
                            flagRes.isPaymentDone = "";
                            flagRes.inputNumber = request.inputNumber;
                            flagRes.collectionMode = "";
                            flagRes.transactionReferenceNumber = "";
                            flagRes.instrumentNumber = "";
                            flagRes.collectionDate = "";
                            flagRes.collectionAmount = "";
                            flagRes.collectionSource = "";
                            flagRes.instrumentAmount = "";
                            flagRes.receiptNumber = "";
                            flagRes.premiumToCollect = "";
                            flagRes.responseCode = "501";
                            flagRes.messageDescription = "Response not received from getEntity";

                            sqlparams.Clear();
                            sqlparams.Add("@Id", id);
                            sqlparams.Add("@ResMessage", new JavaScriptSerializer().Serialize(flagRes));
                            dal.execute_sprc("SP_UpdateLogs", sqlparams);
                            return new JavaScriptSerializer().Serialize(flagRes);
                        }
                        else
                        {
                            // The same parsing and message choice as on the new-business path
                            // follows. A missing response object again throws into the catch.
                            responseObject = JsonConvert.DeserializeObject<GetEntity_Resp>(response1);

                            Objs = responseObject.response.messages;
                            if (Objs != null && Objs.Count > 0)
                            {
                                firstObj = Objs[0];
                                messageDescription = firstObj.messageDescription;
                            }
                            else
                            {
                                messageDescription = responseObject.response.responseMessage;
                            }

                            if (responseObject.response.responseCode.ToString() != "200")
                            {
                                // On the renewal path a non-200 getEntity answer reports NO, where
                                // the new-business path leaves the flag empty.
                                flagRes.isPaymentDone = "NO";
                                flagRes.inputNumber = request.inputNumber;
                                flagRes.collectionMode = "";
                                flagRes.transactionReferenceNumber = "";
                                flagRes.instrumentNumber = "";
                                flagRes.collectionDate = "";
                                flagRes.collectionAmount = "";
                                flagRes.collectionSource = "";
                                flagRes.instrumentAmount = "";
                                flagRes.receiptNumber = "";
                                flagRes.premiumToCollect = "";
                                flagRes.responseCode = responseObject.response.responseCode;
                                flagRes.messageDescription = messageDescription;

                                sqlparams.Clear();
                                sqlparams.Add("@Id", id);
                                sqlparams.Add("@ResMessage", new JavaScriptSerializer().Serialize(flagRes));
                                dal.execute_sprc("SP_UpdateLogs", sqlparams);

                                return new JavaScriptSerializer().Serialize(flagRes);
                            }
                            else
                            {
                                // The same null reads as on the new-business path throw into the
                                // catch here.
                                result = responseObject.entityDetail;
                                result1 = result.entityDetails;
                                result2 = result1.collectionDetail;

                                // An empty or missing collection list on a 200 answer reports NO
                                // with the remote code, as on the new-business path.
                                if(result2==null || result2.Count==0)
                                {
                                    flagRes.isPaymentDone = "NO";
                                    flagRes.inputNumber = request.inputNumber;
                                    flagRes.collectionMode = "";
                                    flagRes.transactionReferenceNumber = "";
                                    flagRes.instrumentNumber = "";
                                    flagRes.collectionDate = "";
                                    flagRes.collectionAmount = "";
                                    flagRes.collectionSource = "";
                                    flagRes.instrumentAmount = "";
                                    flagRes.receiptNumber = "";
                                    flagRes.premiumToCollect = "";
                                    flagRes.responseCode = responseObject.response.responseCode;
                                    flagRes.messageDescription = messageDescription;

                                    sqlparams.Clear();
                                    sqlparams.Add("@Id", id);
                                    sqlparams.Add("@ResMessage", new JavaScriptSerializer().Serialize(flagRes));
                                    dal.execute_sprc("SP_UpdateLogs", sqlparams);

                                    return new JavaScriptSerializer().Serialize(flagRes);
                                }
                                else
                                {
                                    // As for new business, only the first collection entry is
                                    // mapped, and this path falls through to the common return.
                                    collectionDetailsObj = result2[0];

                                    flagRes.isPaymentDone = "YES";
                                    flagRes.inputNumber = request.inputNumber;
                                    flagRes.collectionMode = collectionDetailsObj.collectionMode;
                                    flagRes.transactionReferenceNumber = collectionDetailsObj.transactionReferenceNumber;
                                    flagRes.instrumentNumber = collectionDetailsObj.instrumentNumber;
                                    flagRes.collectionDate = collectionDetailsObj.collectionDate;
                                    flagRes.collectionAmount = collectionDetailsObj.collectionAmount;
                                    flagRes.collectionSource = collectionDetailsObj.collectionSource;
                                    flagRes.instrumentAmount = collectionDetailsObj.instrumentAmount;
                                    flagRes.receiptNumber = collectionDetailsObj.receiptNumber;
                                    flagRes.premiumToCollect = collectionDetailsObj.premiumToCollect;
                                    flagRes.responseCode = responseObject.response.responseCode;
                                    flagRes.messageDescription = messageDescription;

                                    sqlparams.Clear();
                                    sqlparams.Add("@Id", id);
                                    sqlparams.Add("@ResMessage", new JavaScriptSerializer().Serialize(flagRes));
                                    dal.execute_sprc("SP_UpdateLogs", sqlparams);
                                }

                            }
                        }
                    }
                }
                else
                {
                    // Any businessType other than NB or RN, including null or empty, is rejected
                    // here without a remote call.
                    flagRes.isPaymentDone = "";
                    flagRes.inputNumber = request.inputNumber;
                    flagRes.collectionMode = "";
                    flagRes.transactionReferenceNumber = "";
                    flagRes.instrumentNumber = "";
                    flagRes.collectionDate = "";
                    flagRes.collectionAmount = "";
                    flagRes.collectionSource = "";
                    flagRes.instrumentAmount = "";
                    flagRes.receiptNumber = "";
                    flagRes.premiumToCollect = "";
                    flagRes.responseCode = "501";
                    flagRes.messageDescription = "Invalid value for Business type! Expected values are NB or RN";

                    sqlparams.Clear();
                    sqlparams.Add("@Id", id);
                    sqlparams.Add("@ResMessage", new JavaScriptSerializer().Serialize(flagRes));
                    dal.execute_sprc("SP_UpdateLogs", sqlparams);
                    return new JavaScriptSerializer().Serialize(flagRes);
                }
               
               
            }
            catch (Exception ex)
            {
                // All thirteen reply fields are overwritten. A failure while logging a YES answer
                // therefore turns it into a 501 reply.
                flagRes.isPaymentDone = "";
                // The null-conditional keeps this line from throwing again when the request body
                // itself was null.
                flagRes.inputNumber = request?.inputNumber;
                flagRes.collectionMode = "";
                flagRes.transactionReferenceNumber = "";
                flagRes.instrumentNumber = "";
                flagRes.collectionDate = "";
                flagRes.collectionAmount = "";
                flagRes.collectionSource = "";
                flagRes.instrumentAmount = "";
                flagRes.receiptNumber = "";
                flagRes.premiumToCollect = "";
                flagRes.responseCode = "501";
                // The caller sees the raw exception message, such as a JSON parse error or
                // null-reference text.
                flagRes.messageDescription = ex.Message;

                // The log database may itself be the failure; the answer is returned either way.
                try
                {
                    sqlparams.Clear();
                    sqlparams.Add("@Id", id);
                    sqlparams.Add("@ResMessage", new JavaScriptSerializer().Serialize(flagRes));
                    dal.execute_sprc("SP_UpdateLogs", sqlparams);
                }
                catch (Exception)
                {
                }
            }
            // The YES paths and the catch both end here. Every earlier exit returns its own
            // serialization of flagRes.
            return new JavaScriptSerializer().Serialize(flagRes);

        }


        /// <summary>
        /// Builds a NO answer from one remote message and response. The code comes from
        /// response.responseCode as text and the description from the message, and every collection
        /// field is empty. inputNumber is not set. A null message or response throws.
        /// </summary>
        public Flag_Res returnRespObj(Message message,Response response)
        {
            Flag_Res errFlagResp = new Flag_Res();
            errFlagResp.isPaymentDone = "NO";
            errFlagResp.collectionMode = "";
            errFlagResp.transactionReferenceNumber = "";
            errFlagResp.instrumentNumber = "";
            errFlagResp.collectionDate = "";
            errFlagResp.collectionAmount = "";
            errFlagResp.collectionSource = "";
            errFlagResp.instrumentAmount = "";
            errFlagResp.receiptNumber = "";
            errFlagResp.premiumToCollect = "";
            errFlagResp.responseCode = response.responseCode.ToString();
            errFlagResp.messageDescription = message.messageDescription;

            return errFlagResp;
        }

    }
}
