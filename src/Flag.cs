using System;

namespace PaymentStatus
{
    /// <summary>
    /// Body of POST /Payment_Status: businessType NB or RN, inputType P (policy) or Q (proposal).
    /// </summary>
    public class Flag_Req
    {
        public string businessType { get; set; }
        public string inputType { get; set; }
        public string inputNumber { get; set; }
    }

    /// <summary>
    /// The answer of Flag_Service, serialized with JavaScriptSerializer.
    /// </summary>
    public class Flag_Res
    {
        public string isPaymentDone { get; set; }
        public string inputNumber { get; set; }
        public string collectionMode { get; set; }
        public string transactionReferenceNumber { get; set; }
        public string instrumentNumber { get; set; }
        public string collectionDate { get; set; }
        public string collectionAmount { get; set; }
        public string collectionSource { get; set; }
        public string instrumentAmount { get; set; }
        public string receiptNumber { get; set; }
        public string premiumToCollect { get; set; }
        public string responseCode { get; set; }
        public string messageDescription { get; set; }
    }
}
