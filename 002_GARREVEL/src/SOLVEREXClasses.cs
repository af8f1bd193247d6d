/*
 * Defines the data objects the app exchanges with a server. There is one request envelope holding
 * an operation name and arbitrary data, and one generic response. Each remaining response type
 * carries statusCode and statusMessage, and usually a morePages flag. Its payload holds records
 * for AWP transactions, machine types, machines, SLUs, engineers, settlements with their detail
 * breakdown, or retailers. Every class exposes public get/set properties that can be filled by
 * name, and several use private backing fields whose getters replace null with "" or 0.
 * Millisecond timestamps are also exposed as read-only DateTime? properties computed through
 * SOLVEREXTools.ConvertTimestampToDateGMTFromMilli.
 */
using Amazon.Extensions.CognitoAuthentication;
using Amazon.Runtime;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GARREVEL
{
    /// <summary>
    /// Holds no members; every data class below is a separate top-level type in the namespace, not
    /// nested inside this one.
    /// </summary>
    public class SOLVEREXClasses
    {




    }



    // This is our data class to bind upload
    // request data from the app to the server...
    [System.Serializable]
    public class SOLVEREX_PostRequest
    {
        /// <summary>
        /// Names the server-side operation to run; SOLVEREX_PostResponse carries an operation name
        /// back in requestedOperation.
        /// </summary>
        public string operation { get; set; } 
        /// <summary>
        /// Typed as object so any payload shape can travel in the same envelope.
        /// </summary>
        public object data { get; set; } 
    }

    // This is our data class to bind upload
    // response data from the server...
    [System.Serializable]
    public class SOLVEREX_PostResponse
    {
        public string requestedOperation { get; set; }
        public int statusCode { get; set; }
        public string statusMessage { get; set; }
    }

    // This is our AWP Transaction class to bind the data
    [System.Serializable]
    public class SOLVEREX_AWPTransactions
    {
        /// <summary>
        /// Milliseconds, per the trailing note. Because this is a non-nullable long, a missing
        /// value stays 0 and is still passed to the converter by the date getter below.
        /// </summary>
        public long timeStamp { set; get; } //ms
        public string transactionType { set; get; }
        public string transactionToken { set; get; }


        /// <summary>
        /// May hold null; the public amount getter hides that from readers.
        /// </summary>
        private int? _amount;
        /// <summary>
        /// The getter never yields null: an unset or null amount reads as 0, so callers can add
        /// amounts without null checks. The setter stores whatever it is given, null included.
        /// </summary>
        public int? amount
        {
            get
            {
                return (_amount == null) ? 0 : _amount;
            }
            set
            {
                _amount = value;
            }
        }

        private int? _award;
        /// <summary>
        /// Follows the same rule as amount: a null award is stored as null but reads as 0.
        /// </summary>
        public int? awardAmount
        {
            get
            {
                return (_award == null) ? 0 : _award;
            }
            set
            {
                _award = value;
            }
        }

        public string currencyCode { set; get; }
        public string operatorMachineReference { set; get; }
        public string manufacturersAwpSerialNumber { set; get; }
        public string machineDescription { set; get; }
        public string settlementToken { set; get; }
        public string invoiceNumber { set; get; }


        /// <summary>
        /// Read-only and recomputed on each read from timeStamp, so assigning a date elsewhere
        /// cannot change it. Unlike the other date getters in this file, it has no null branch of
        /// its own, since timeStamp cannot be null.
        /// </summary>
        public DateTime? date
        {
            get {
                return SOLVEREXTools.ConvertTimestampToDateGMTFromMilli(timeStamp);
            }
        }


    }

    // This is our AWP Transaction Payload class to bind the data
    [System.Serializable]
    public class SOLVEREX_AWPTransactionPayload
    {
        /// <summary>
        /// The transactions of one page. pageTotals and requestTotals share the
        /// SOLVEREX_AWPTransactionTotals shape, so page and request sums can be compared field for
        /// field.
        /// </summary>
        public List<SOLVEREX_AWPTransactions> awpTransactions { set; get; }
        public SOLVEREX_AWPTransactionTotals pageTotals { set; get; }
        public SOLVEREX_AWPTransactionTotals requestTotals { set; get; }
        /// <summary>
        /// Taken as received; it is not derived here from the awpTransactions list.
        /// </summary>
        public int distinctPlayerAccounts { set; get; }
    }

    // This is our AWP Transaction Totals to bind the data
    [System.Serializable]
    public class SOLVEREX_AWPTransactionTotals
    {
        /// <summary>
        /// Plain int sums, unlike the nullable amounts on single transactions; an absent total
        /// binds as 0.
        /// </summary>
        public int totalDepositAmount { set; get; }
        public int totalDepositAwardAmount { set; get; }
        public int totalWithdrawalAmount { set; get; }
        public int totalWithdrawalAwardAmount { set; get; }
    }






    // This is our AWP Machine Transactions class used to bind the data
    [System.Serializable]
    public class SOLVEREX_AWPMachineTransactionResponse
    {
        /// <summary>
        /// pageSize, totalResultSize and morePages all come from the server; nothing in this class
        /// computes them from the payload.
        /// </summary>
        public int pageSize       { set; get; }
        public int totalResultSize        { set; get; }
        public int statusCode              { set; get; } 
        public string statusMessage        { set; get; }
        public bool morePages              { set; get; }
        public SOLVEREX_AWPTransactionPayload payload { set; get; }
    }


 



    // This is our Types class to bind the data
    [System.Serializable]
    public class SOLVEREX_AWPTypesResponse
    {
        public int statusCode { set; get; }
        public string statusMessage { set; get; }
        public bool morePages { set; get; }
        /// <summary>
        /// Each entry's machineTypeToken uses the same name found on SOLVEREX_AWPMachine and
        /// SOLVEREX_SLUData.
        /// </summary>
        public List<SOLVEREX_AWPType> payload { set; get; }
    }

    [System.Serializable]
    public class SOLVEREX_AWPType
    {
        public string machineTypeToken { set; get; }
        public string awpTypeDescription { set; get; }
        public string awpManufacturer { set; get; }
        public string className { set; get; }
        public string machineCategory { set; get; }
        /// <summary>
        /// Held as a string, not a number, so it is kept exactly as received.
        /// </summary>
        public string overrideMinAgeOForPlay { set; get; }
        /// <summary>
        /// Nullable with no default substitution, so an absent value stays null. This differs from
        /// requiresInitialRegistrationAuthorisation on SOLVEREX_AWPMachine, which turns null into
        /// false.
        /// </summary>
        public bool? defaultRequiresInitialRegistrationAuthorisation { set; get; }
    }




    






    // This is our Machine class to bind the data
    [System.Serializable]
    public class SOLVEREX_AWPMachinesResponse
    {
        public int statusCode { set; get; }
        public string statusMessage { set; get; }
        public bool morePages { set; get; }
        public List<SOLVEREX_AWPMachine> payload { set; get; }
    }

    [System.Serializable]
    public class SOLVEREX_AWPMachine
    {
        public string className { set; get; }
        public string machineTypeToken { set; get; }
        public string machineDescription { set; get; }

        private string _notes;
        /// <summary>
        /// The getter returns "" in place of null, so string code can use the value directly, while
        /// the setter keeps null as given. tpSluSerialNumber, qrCodeUrl, machineImageUrl,
        /// retailerName, retailerSite and operatorMachineMetadata repeat this same pattern.
        /// </summary>
        public string machineNotes
        {
            get {
                return (_notes == null) ? "" : _notes;
            }
            set {
                _notes = value;
            }
        }

        public string awpManufacturer { set; get; }
        public string manufacturersAwpSerialNumber { set; get; } 
        public string operatorMachineReference { set; get; } 

        private string _slu;
        public string tpSluSerialNumber
        {
            get {
                return (_slu == null) ? "" : _slu;
            }
            set {
                _slu = value;
            }
        }


        /// <summary>
        /// Nullable millisecond link start. The connected getter turns it into a date and returns
        /// null while this is null.
        /// </summary>
        public long? tpSluAwpLinkStartDatetime { set; get; }


        /// <summary>
        /// A plain bool, so the stored value is only ever true or false, and it starts as false.
        /// </summary>
        private bool _auth_req;
        /// <summary>
        /// Declared bool? so a null can be assigned, but the setter maps null to false and the
        /// getter returns the stored bool. Reads are therefore never null: assigning null and then
        /// reading gives false.
        /// </summary>
        public bool? requiresInitialRegistrationAuthorisation
        {
            set
            {
                _auth_req = (value != null) ? (bool)value : false;
            }
            get {
                return _auth_req;
            }
        }


        /// <summary>
        /// Feeds gbgStatus below, which matches its value against literal strings, so exact
        /// spelling and casing decide the resulting number.
        /// </summary>
        public string initialRegistrationAuthorisationState { set; get; }

        private string _qr;
        public string qrCodeUrl
        {
            get { return (_qr == null) ? "" : _qr; }
            set { _qr = value; }
        }

        private string _img;
        public string machineImageUrl
        {
            get { return (_img == null) ? "" : _img; }
            set { _img = value; }
        }
        /// <summary>
        /// Derived entirely from initialRegistrationAuthorisationState. The setter body is empty,
        /// so any value assigned to it, including one bound from data, is discarded.
        /// </summary>
        public int gbgStatus
        {
            set
            {
            }

            get
            {
                // Matching is literal and case-sensitive: "notAuthorised" gives 0,
                // "requestedAuthorisation" 1, "grantedAuthorisation" 2, "aceptedAuthorisation" 3
                // and "readyToPlay" 4. Any other text, another casing, or null falls to the
                // default of 5. For example, "ReadyToPlay" yields 5, not 4.
                switch (initialRegistrationAuthorisationState)
                {
                    case "notAuthorised":
                        return 0;
                    case "requestedAuthorisation":
                        return 1;
                    case "grantedAuthorisation":
                        return 2;
                    case "aceptedAuthorisation":
                        return 3;
                    case "readyToPlay":
                        return 4;
                    default:
                        return 5;
                }
            }
        }


        private string _retailer;
        public string retailerName {
            get {
                return (_retailer == null) ? "" : _retailer;
            }
            set {
                _retailer = value;

            }
        }


        private string _site;
        public string retailerSite
        {
            get
            {
                return (_site == null) ? "" : _site;
            }
            set
            {
                _site = value;
            }
        }

        public string gbgMachineMacAddress { set; get; }



        /// <summary>
        /// Returns null while tpSluAwpLinkStartDatetime is null. The cast to long runs only after
        /// that null check, so a missing value never reaches the cast.
        /// </summary>
        public DateTime? connected
        {
            get {
                if (tpSluAwpLinkStartDatetime != null)
                {
                    return SOLVEREXTools.ConvertTimestampToDateGMTFromMilli((long)tpSluAwpLinkStartDatetime);
                }
                else
                {
                    return null;
                }
            }
        }


        private int? _pop;
        /// <summary>
        /// Uses the same null-to-0 getter as the transaction amounts; cashPriceOfPlay below follows
        /// it as well.
        /// </summary>
        public int? priceOfPlay
        {
            get
            {
                return (_pop == null) ? 0 : _pop;
            }
            set
            {
                _pop = value;
            }
        }


        private int? _cpop;
        public int? cashPriceOfPlay
        {
            get
            {
                return (_cpop == null) ? 0 : _cpop;
            }
            set
            {
                _cpop = value;
            }
        }


        private string _sys_link;
        /// <summary>
        /// Empty string when unset, per the backing-field pattern above.
        /// </summary>
        public string operatorMachineMetadata {
            get
            {
                return (_sys_link == null) ? "" : _sys_link;
            }
            set
            {
                _sys_link = value;
            }
        }


        /// <summary>
        /// Builds a new machine that copies only nine values: notes, description, image URL, type
        /// token, serial number, manufacturer, operator reference and both prices. Everything else
        /// starts unset, including className, the SLU serial, retailer data, authorisation state
        /// and the link timestamp. In the copy those string getters therefore read "",
        /// requiresInitialRegistrationAuthorisation reads false, connected reads null and gbgStatus
        /// reads 5. Values are read through the source's getters, so a source with null notes or a
        /// null price gives the copy "" or 0, not null.
        /// </summary>
        public SOLVEREX_AWPMachine Clone()
        {
            return new SOLVEREX_AWPMachine
            {
                machineNotes = this.machineNotes,
                machineDescription = this.machineDescription,
                machineImageUrl = this.machineImageUrl,
                machineTypeToken = this.machineTypeToken,
                manufacturersAwpSerialNumber = this.manufacturersAwpSerialNumber,
                awpManufacturer = this.awpManufacturer,
                operatorMachineReference = this.operatorMachineReference,
                cashPriceOfPlay = this.cashPriceOfPlay,
                priceOfPlay = this.priceOfPlay
            };
        }

    } 



  



    // This is our SLU class to bind the data
    [System.Serializable]
    public class SOLVEREX_SLUResponse
    {
        public int statusCode { set; get; }
        public string statusMessage { set; get; }
        public bool morePages { set; get; }
        /// <summary>
        /// Paging data as received, as on the transaction response.
        /// </summary>
        public int pageSize { set; get; }
        public int totalResultSize { set; get; }

        public List<SOLVEREX_SLUData> payload { set; get; }
    }
    [System.Serializable]
    public class SOLVEREX_SLUData
    {
        public string machineTypeToken { set; get; }
        public string tpSluRole { set; get; }
        public string tpSluSerialNumber { set; get; }
        public string operatorMachineReference { set; get; }
        public string machineDescription { set; get; }
        public string manufacturersAwpSerialNumber { set; get; }
        /// <summary>
        /// The fee fields are nullable with no default substitution, so a missing fee stays null,
        /// unlike the priced fields on SOLVEREX_AWPMachine.
        /// </summary>
        public int? awpDepositFeePctBp { set; get; }
        public double? sluDailyFeeAmount { set; get; }
        public int? awpWithdrawalFeePctBp { set; get; }
        /// <summary>
        /// A plain bool, so an absent value binds as false.
        /// </summary>
        public bool isSoftwareUpdateRequired { set; get; }
        public long? tpSluAwpLinkStartDatetime { set; get; }
        public long? latestConnectionTimestamp { set; get; }
        /// <summary>
        /// Recomputed on each read from latestConnectionTimestamp and null when that is null. The
        /// connected getter below does the same with tpSluAwpLinkStartDatetime.
        /// </summary>
        public DateTime? lastConnect
        {
            get
            {
                if (latestConnectionTimestamp != null)
                {
                    return SOLVEREXTools.ConvertTimestampToDateGMTFromMilli((long)latestConnectionTimestamp);
                }
                else
                {
                    return null;
                }
            }
        }
        public DateTime? connected
        {
            get
            {
                if (tpSluAwpLinkStartDatetime != null)
                {
                    return SOLVEREXTools.ConvertTimestampToDateGMTFromMilli((long)tpSluAwpLinkStartDatetime);
                }
                else
                {
                    return null;
                }
            }
        }
    }




    // This is our Engineer class to bind the data
    [System.Serializable]
    public class SOLVEREX_EngineerResponse
    {
        public int statusCode { set; get; }
        public string statusMessage { set; get; }
        public bool morePages { set; get; }
        public List<SOLVEREX_Engineer> payload { set; get; }
    }
    [System.Serializable]
    public class SOLVEREX_Engineer
    {
        public string email { set; get; }
        public string phoneNumber { set; get; }
        public string givenName { set; get; }
        public string familyName { set; get; }
        /// <summary>
        /// A plain bool; an absent value binds as false.
        /// </summary>
        public bool isEnabled { set; get; }
    }




    // This is our Settlement class to bind the data
    [System.Serializable]
    public class SOLVEREX_SettlementResponse
    {
        public int statusCode { set; get; }
        public string statusMessage { set; get; }
        public bool morePages { set; get; }
        public int pageSize { set; get; }
        public int totalResultSize { set; get; }

        /// <summary>
        /// A settlement list with paging fields, in the same shape as the SLU response.
        /// </summary>
        public List<SOLVEREX_SettlementData> payload { set; get; }
    }

    [System.Serializable]
    public class SOLVEREX_SettlementData
    {
        public string settlementToken { set; get; }
        public string invoiceNumber { set; get; }
        /// <summary>
        /// The summary amounts are doubles, and SOLVEREX_SD_Totals repeats these names field for
        /// field.
        /// </summary>
        public double totalAwpDepositAmount { set; get; }
        public double totalAwpDepositFeeAmount { set; get; }
        public double totalAwpWithdrawalAmount { set; get; }
        public double totalAwpWithdrawalFeeAmount { set; get; }
        public double totalAwpAwardDepositAmount { set; get; }
        public double totalAwpAwardWithdrawalAmount { set; get; }
        public double totalAwpAwardReclaimAmount { set; get; }
        public int activeSluCount { set; get; }
        public double totalSluDailyFeeAmount { set; get; }
        public double grossSettlementAmount { set; get; }
        public double totalFeesAmount { set; get; }
        public double totalVatAmount { set; get; }
        public double totalFeesInclVatAmount { set; get; }
        public double netSettlementAmount { set; get; }
        /// <summary>
        /// Each of these three nullable timestamps feeds one read-only date below (processed,
        /// periodStart and periodEnd), which is null whenever its timestamp is null.
        /// </summary>
        public long? settlementProcessTimestamp { set; get; }
        public long? settlementPeriodStartTimestamp { set; get; }
        public long? settlementPeriodEndTimestamp { set; get; }
        public DateTime? processed
        {
            get
            {
                if (settlementProcessTimestamp != null)
                {
                    return SOLVEREXTools.ConvertTimestampToDateGMTFromMilli((long)settlementProcessTimestamp);
                }
                else
                {
                    return null;
                }
            }
        }
        public DateTime? periodStart
        {
            get
            {
                if (settlementPeriodStartTimestamp != null)
                {
                    return SOLVEREXTools.ConvertTimestampToDateGMTFromMilli((long)settlementPeriodStartTimestamp);
                }
                else
                {
                    return null;
                }
            }
        }
        public DateTime? periodEnd
        {
            get
            {
                if (settlementPeriodEndTimestamp != null)
                {
                    return SOLVEREXTools.ConvertTimestampToDateGMTFromMilli((long)settlementPeriodEndTimestamp);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Same type as SOLVEREX_SettlementDetailResponse.payload, so a fetched detail can be kept
        /// on its settlement summary; nothing in this file assigns it.
        /// </summary>
        public SOLVEREX_SettlementDetailData downloaded_data { set; get; }


    }








    // This is our Settlement Detail class to bind the data
    [System.Serializable]
    public class SOLVEREX_SettlementDetailResponse
    {
        public int statusCode { set; get; }
        public string statusMessage { set; get; }
        /// <summary>
        /// A single detail object rather than a list, so this response has no paging fields.
        /// </summary>
        public SOLVEREX_SettlementDetailData payload { set; get; }
    }

    [System.Serializable]
    public class SOLVEREX_SettlementDetailData
    {
        /// <summary>
        /// Splits one settlement into its parameters, per-transaction rows, per-SLU fee rows,
        /// per-machine meter rows and overall totals.
        /// </summary>
        public SOLVEREX_SD_Parameter parameters { set; get; }
        public List<SOLVEREX_SD_Transactions> transactions { set; get; }
        public List<SOLVEREX_SD_Slus> slus { set; get; }
        public List<SOLVEREX_SD_Meters> meters { set; get; }
        public SOLVEREX_SD_Totals totals { set; get; }
    }


    [System.Serializable]
    public class SOLVEREX_SD_Parameter
    {
        /// <summary>
        /// The @ prefix allows the keyword operator as a property name; the property's real name is
        /// operator, and that is the name any name-based binding sees.
        /// </summary>
        public string @operator { set; get; }
        public string settlementToken { set; get; }
        public string invoiceNumber { set; get; }
        /// <summary>
        /// The same three nullable timestamps and matching date getters as on
        /// SOLVEREX_SettlementData.
        /// </summary>
        public long? settlementProcessTimestamp { set; get; }
        public long? settlementPeriodStartTimestamp { set; get; }
        public long? settlementPeriodEndTimestamp { set; get; }
        public DateTime? processed
        {
            get
            {
                if (settlementProcessTimestamp != null)
                {
                    return SOLVEREXTools.ConvertTimestampToDateGMTFromMilli((long)settlementProcessTimestamp);
                }
                else
                {
                    return null;
                }
            }
        }
        public DateTime? periodStart
        {
            get
            {
                if (settlementPeriodStartTimestamp != null)
                {
                    return SOLVEREXTools.ConvertTimestampToDateGMTFromMilli((long)settlementPeriodStartTimestamp);
                }
                else
                {
                    return null;
                }
            }
        }
        public DateTime? periodEnd
        {
            get
            {
                if (settlementPeriodEndTimestamp != null)
                {
                    return SOLVEREXTools.ConvertTimestampToDateGMTFromMilli((long)settlementPeriodEndTimestamp);
                }
                else
                {
                    return null;
                }
            }
        }
    }


    [System.Serializable]
    public class SOLVEREX_SD_Transactions
    {
        /// <summary>
        /// Nullable timestamp with no date getter in this class.
        /// </summary>
        public long? timestamp { set; get; }
        public string transactionToken { set; get; }
        public string transactionType { set; get; }
        public int amount { set; get; }
        public int awardAmount { set; get; }
        /// <summary>
        /// An int here, while operatorAwardFeePctBp is double?, so the two rates differ in
        /// precision and in whether they can be null.
        /// </summary>
        public int awpTransactionFeePctBp { set; get; }
        public double? operatorAwardFeePctBp { set; get; }
        public double? awpTransactionFeeAmount { set; get; }
        public double? awpAwardReclaimAmount { set; get; }
        public string currencyCode { set; get; }
        public string machineManufacturer { set; get; }
        public string manufacturersAwpSerialNumber { set; get; }
        public string operatorMachineReference { set; get; }
        public string machineType { set; get; }
        public string sluSerialNumber { set; get; }
        /// <summary>
        /// The same two meter-delta names appear per machine on SOLVEREX_SD_Meters.
        /// </summary>
        public int appCreditMeterDelta { set; get; }
        public int appPaymentMeterDelta { set; get; }
    }



    [System.Serializable]
    public class SOLVEREX_SD_Slus
    {
        public string sluSerialNumber { set; get; }
        /// <summary>
        /// Fee runs for one SLU; each SOLVEREX_SD_SluFee pairs a day count with a daily amount.
        /// </summary>
        public List<SOLVEREX_SD_SluFee> dailyFees { set; get; }
        /// <summary>
        /// Held as long? with no date getter, unlike the timestamps on the parameter class.
        /// </summary>
        public long? activatedTimestampStr { set; get; }
        public int totalSingleSluDailyFeeAmount { set; get; }
    }


    [System.Serializable]
    public class SOLVEREX_SD_SluFee
    {
        /// <summary>
        /// Nothing here multiplies the day count by sluDailyFeeAmount; any total comes from the
        /// server, as in totalSingleSluDailyFeeAmount.
        /// </summary>
        public int numberOfdays { set; get; }
        public int sluDailyFeeAmount { set; get; }
    }


    [System.Serializable]
    public class SOLVEREX_SD_Meters
    {
        public string operatorMachineReference { set; get; }
        public string manufacturersAwpSerialNumber { set; get; }
        /// <summary>
        /// Meter totals are ints, while the settlement totals are doubles.
        /// </summary>
        public int totalAwpDepositMeterAmount { set; get; }
        public int totalAwpWithdrawalMeterAmount { set; get; }
        public int totalAwpAwardDepositMeterAmount { set; get; }
        public int totalAwpAwardWithdrawalMeterAmount { set; get; }
        public int appCreditMeterDelta { set; get; }
        public int appPaymentMeterDelta { set; get; }
    }



    [System.Serializable]
    public class SOLVEREX_SD_Totals
    {
        /// <summary>
        /// Uses the same field names as the summary totals on SOLVEREX_SettlementData, so the two
        /// can be compared one to one.
        /// </summary>
        public double totalAwpDepositAmount { set; get; }
        public double totalAwpDepositFeeAmount { set; get; }
        public double totalAwpWithdrawalAmount { set; get; }
        public double totalAwpWithdrawalFeeAmount { set; get; }
        public double totalAwpAwardDepositAmount { set; get; }
        public double totalAwpAwardWithdrawalAmount { set; get; }
        public double totalAwpAwardReclaimAmount { set; get; }
        public int activeSluCount { set; get; }
        public double totalSluDailyFeeAmount { set; get; }
        public double grossSettlementAmount { set; get; }
        public double totalFeesAmount { set; get; }
        public double totalVatAmount { set; get; }
        public double totalFeesInclVatAmount { set; get; }
        public double netSettlementAmount { set; get; }
    }





    // This is our Retailer class to bind the data
    [System.Serializable]
    public class SOLVEREX_RetailerResponse
    {
        public int statusCode { set; get; }
        public string statusMessage { set; get; }
        public bool morePages { set; get; }
        public List<SOLVEREX_Retailer> payload { set; get; }
    }
    [System.Serializable]
    public class SOLVEREX_Retailer
    {
        /// <summary>
        /// SOLVEREX_AWPMachine carries retailerName and retailerSite but no retailer token, so
        /// matching a machine to one of these records can only go by name.
        /// </summary>
        public string retailerToken { set; get; }
        public string retailerName { set; get; }
    }




}
