/*
 * Plain data classes that mirror the JSON replies of the core system's getEntity and
 * getRenewalProposalDetails calls, so a deserializer can fill them by property name. Property
 * names keep the lower camel case of the JSON keys. Every value, including amounts and dates, is
 * held as a string, so no number or date parsing happens here.
 */
using System;
using System.Collections.Generic;

namespace PaymentStatus
{
    /// <summary>
    /// Reply of the core system's getEntity call.
    /// </summary>
    public class GetEntity_Resp
    {
        /// <summary>
        /// Carries the core system's code and messages; it is present in both success and not-found
        /// replies.
        /// </summary>
        public Response response { get; set; }
        /// <summary>
        /// Stays null when the reply has no entityDetail key, so readers must check response first.
        /// </summary>
        public EntityDetail entityDetail { get; set; }
    }

    public class Response
    {
        public List<Message> messages { get; set; }
        public string responseMessage { get; set; }
        public string responseCode { get; set; }
    }

    public class Message
    {
        public string messageDescription { get; set; }
    }

    public class EntityDetail
    {
        public EntityDetails entityDetails { get; set; }
    }

    public class EntityDetails
    {
        /// <summary>
        /// A list because a proposal can have several collections; the tests expect the first entry
        /// to be the one reported.
        /// </summary>
        public List<CollectionDetail> collectionDetail { get; set; }
    }

    public class CollectionDetail
    {
        public string collectionMode { get; set; }
        public string transactionReferenceNumber { get; set; }
        public string instrumentNumber { get; set; }
        public string collectionDate { get; set; }
        public string collectionAmount { get; set; }
        public string collectionSource { get; set; }
        public string instrumentAmount { get; set; }
        public string receiptNumber { get; set; }
        public string premiumToCollect { get; set; }
    }

    /// <summary>
    /// Reply of the core system's getRenewalProposalDetails call.
    /// </summary>
    public class GetRenewalProposalDetails_Resp
    {
        public List<RenewedQuote> renewedQuotes { get; set; }
    }

    public class RenewedQuote
    {
        public string childPolicyNumber { get; set; }
        public string childProposalNumber { get; set; }
    }
}
