/*
 * Signs in through Cognito with a user name and password, keeps the returned ID token and its
 * expiry, and runs every API operation through Post. Validate has to succeed before the
 * operations, since Post only adds the Authorization header when a token is held. Post blocks the
 * calling thread until the reply arrives and turns any exception into a response of the expected
 * type. The list methods then replace a missing payload with an empty one, so callers can
 * enumerate the result even when a call failed.
 */
using Amazon;
using Amazon.CognitoIdentityProvider;
using Amazon.Extensions.CognitoAuthentication;
using Amazon.Runtime;
using GARREVEL.Serialise;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace GARREVEL
{
    // Client for the SOLVEREX web API. Every operation is one POST of a SOLVEREX_PostRequest
    // {operation, data} to the API URL with the header "Authorization: <IdToken>"; the reply is the
    // JSON of the response class. statusCode 0 is success. Timestamps are ms since 1970-01-01.
    // The data objects, by operation:
    //   getMachines, getAwpTypes, getRetailers, getSlus, getEngineers: none
    //   createMachine: manufacturersAwpSerialNumber, machineTypeToken, operatorMachineReference,
    //       machineNotes, retailerToken, retailerSite, gbgMachineMacAddress, priceOfPlay,
    //       cashPriceOfPlay (null = leave as it is), operatorMachineMetadata
    //   updateMachineSerial: manufacturersAwpSerialNumber, machineTypeToken, operatorMachineReference,
    //       newManufacturersAwpSerialNumber, newMachineTypeToken
    //   removeMachine: manufacturersAwpSerialNumber, machineTypeToken
    //   connectSlu, removeSlu: tpSluSerialNumber, manufacturersAwpSerialNumber, machineTypeToken,
    //       operatorMachineReference
    //   enableGbg: manufacturersAwpSerialNumber, machineTypeToken, operatorMachineReference, disable
    //   createEngineer: givenName, familyName, phoneNumber, email
    //   resendEngineer, disableEngineer, enableEngineer: email
    //   createSiteListing: operatorSiteReference, name, address, address2, city, state, zip, iso
    //   removeSiteListing: operatorSiteReference
    //   getSettlements: fromTimestamp, toTimestamp
    //   getSettlementDetails: settlementToken
    //   getMachineTransactions: fromTimestamp, toTimestamp, manufacturersAwpSerialNumber ("" = all)
    // No member throws: a failure is the expected response with a non-zero statusCode.
    public class SOLVEREXController
    {
        /// <summary>
        /// One HttpClient is shared by every controller and every request.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// Kept from construction so that Validate can be called again to renew the token with the
        /// same credentials.
        /// </summary>
        private readonly string user;
        private readonly string password;
        private readonly string pool;
        private readonly string client;
        private readonly string url;

        /// <summary>
        /// Set by a successful Validate; the public setter also lets a caller supply a token
        /// directly.
        /// </summary>
        public string token { get; set; }
        /// <summary>
        /// Local time of sign-in plus ExpiresIn seconds, e.g. an ExpiresIn of 3600 gives one hour
        /// from the reply.
        /// </summary>
        public DateTime token_expiry { get; set; }

        /// <summary>
        /// These hold data for callers and are never set by this class.
        /// </summary>
        public SOLVEREX_AWPTypesResponse AWP_Types { get; set; }
        public SOLVEREX_RetailerResponse SOLVEREX_Retailers { get; set; }
        public DateTime Types_Refreshed { get; set; }

        /// <summary>
        /// Uses the built-in pool, client id and API address.
        /// </summary>
        public SOLVEREXController(string user, string password)
            : this(user, password, "eu-west-2_SOLVEREX", "solverexpanelclient", "https://api.vendor.example/solverex/")
        {
        }

        public SOLVEREXController(string user, string password, string pool, string client, string url)
        {
            this.user = user;
            this.password = password;
            this.pool = pool;
            this.client = client;
            this.url = url;
        }

        public async Task<bool> Validate()
        {
            try
            {
                // Anonymous credentials suffice for the SRP sign-in; the region is fixed to EU
                // West 2 whatever pool is given.
                AmazonCognitoIdentityProviderClient provider = new AmazonCognitoIdentityProviderClient(new AnonymousAWSCredentials(), RegionEndpoint.EUWest2);
                CognitoUserPool user_pool = new CognitoUserPool(pool, client, provider);
                CognitoUser cognito_user = new CognitoUser(user, client, user_pool, provider);
                AuthFlowResponse auth = await cognito_user.StartWithSrpAuthAsync(new InitiateSrpAuthRequest { Password = password });
                token = auth.AuthenticationResult.IdToken;
                // If any step throws, token and token_expiry keep their earlier values.
                token_expiry = DateTime.Now.AddSeconds(auth.AuthenticationResult.ExpiresIn);
                // True only when a non-empty ID token came back.
                return !string.IsNullOrEmpty(token);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool AuthenticatedSession()
        {
            // Needs both a token and an expiry still in the future by the local clock.
            return !string.IsNullOrEmpty(token) && token_expiry > DateTime.Now;
        }

        // Sends one request; any failure comes back as a T carrying a non-zero statusCode.
        private T Post<T>(string operation, object data) where T : class
        {
            // The HTTP status itself is not checked: any body that parses into T is returned as it
            // is. Only a body that deserialises to null, such as an empty one, is treated as a
            // failure.
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
                if (!string.IsNullOrEmpty(token))
                    request.Headers.TryAddWithoutValidation("Authorization", token);
                string body = SOLVEREXJson.Write(new SOLVEREX_PostRequest { operation = operation, data = data });
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                HttpResponseMessage response = http.SendAsync(request).GetAwaiter().GetResult();
                string reply = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                T result = SOLVEREXJson.Read<T>(reply);
                // The error response is built by writing a SOLVEREX_PostResponse to JSON and
                // reading it back as T, which lets a single catch serve every response type.
                if (result == null)
                    throw new Exception("Empty reply (HTTP " + (int)response.StatusCode + ")");
                return result;
            }
            catch (Exception ex)
            {
                // Every response class carries statusCode and statusMessage under these names.
                return SOLVEREXJson.Read<T>(SOLVEREXJson.Write(new SOLVEREX_PostResponse { requestedOperation = operation, statusCode = -1, statusMessage = ex.Message }));
            }
        }

        /// <summary>
        /// The DateTime's Kind is not looked at, and fractions of a millisecond are truncated;
        /// 1970-01-02 00:00 gives 86400000.
        /// </summary>
        private static long ToTimestamp(DateTime date)
        {
            return (long)(date - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        public SOLVEREX_AWPMachinesResponse GetMachinesList()
        {
            // On failure the payload is null, so an empty list takes its place.
            SOLVEREX_AWPMachinesResponse r = Post<SOLVEREX_AWPMachinesResponse>("getMachines", null);
            r.payload = r.payload ?? new List<SOLVEREX_AWPMachine>();
            return r;
        }

        public SOLVEREX_AWPTypesResponse GetAWPTypesList()
        {
            SOLVEREX_AWPTypesResponse r = Post<SOLVEREX_AWPTypesResponse>("getAwpTypes", null);
            r.payload = r.payload ?? new List<SOLVEREX_AWPType>();
            return r;
        }

        public SOLVEREX_RetailerResponse GetRetailerList()
        {
            SOLVEREX_RetailerResponse r = Post<SOLVEREX_RetailerResponse>("getRetailers", null);
            r.payload = r.payload ?? new List<SOLVEREX_Retailer>();
            return r;
        }

        public SOLVEREX_SLUResponse GetSLUList()
        {
            SOLVEREX_SLUResponse r = Post<SOLVEREX_SLUResponse>("getSlus", null);
            r.payload = r.payload ?? new List<SOLVEREX_SLUData>();
            return r;
        }

        /// <summary>
        /// The anonymous object's property names become the JSON keys, so renaming one changes what
        /// the server receives; pop and cpop are sent as null when no value is given.
        /// </summary>
        public SOLVEREX_PostResponse CreateMachine(string serial, string typeToken, string opRef, string notes, string retailerToken, string site, string mac, int? pop, int? cpop, string sysLink)
        {
            return Post<SOLVEREX_PostResponse>("createMachine", new
            {
                manufacturersAwpSerialNumber = serial,
                machineTypeToken = typeToken,
                operatorMachineReference = opRef,
                machineNotes = notes,
                retailerToken = retailerToken,
                retailerSite = site,
                gbgMachineMacAddress = mac,
                priceOfPlay = pop,
                cashPriceOfPlay = cpop,
                operatorMachineMetadata = sysLink
            });
        }

        /// <summary>
        /// Same request with both prices sent as null.
        /// </summary>
        public SOLVEREX_PostResponse CreateMachine(string serial, string typeToken, string opRef, string notes, string retailerToken, string site, string mac, string sysLink)
        {
            return CreateMachine(serial, typeToken, opRef, notes, retailerToken, site, mac, null, null, sysLink);
        }

        /// <summary>
        /// Identifies the machine by its current serial, type and reference, and gives the new
        /// serial and type.
        /// </summary>
        public SOLVEREX_PostResponse UpdateMachineSerial(string serial, string typeToken, string opRef, string newSerial, string newTypeToken)
        {
            return Post<SOLVEREX_PostResponse>("updateMachineSerial", new
            {
                manufacturersAwpSerialNumber = serial,
                machineTypeToken = typeToken,
                operatorMachineReference = opRef,
                newManufacturersAwpSerialNumber = newSerial,
                newMachineTypeToken = newTypeToken
            });
        }

        public SOLVEREX_PostResponse RemoveMachine(string serial, string typeToken)
        {
            return Post<SOLVEREX_PostResponse>("removeMachine", new { manufacturersAwpSerialNumber = serial, machineTypeToken = typeToken });
        }

        public SOLVEREX_PostResponse ConnectSLU(string slu, string serial, string typeToken, string opRef)
        {
            return Post<SOLVEREX_PostResponse>("connectSlu", new { tpSluSerialNumber = slu, manufacturersAwpSerialNumber = serial, machineTypeToken = typeToken, operatorMachineReference = opRef });
        }

        public SOLVEREX_PostResponse RemoveSLU(string slu, string serial, string typeToken, string opRef)
        {
            return Post<SOLVEREX_PostResponse>("removeSlu", new { tpSluSerialNumber = slu, manufacturersAwpSerialNumber = serial, machineTypeToken = typeToken, operatorMachineReference = opRef });
        }

        /// <summary>
        /// One operation serves both directions: disable true turns it off, false turns it on.
        /// </summary>
        public SOLVEREX_PostResponse EnableGBG(string serial, string typeToken, string opRef, bool disable)
        {
            return Post<SOLVEREX_PostResponse>("enableGbg", new { manufacturersAwpSerialNumber = serial, machineTypeToken = typeToken, operatorMachineReference = opRef, disable = disable });
        }

        public SOLVEREX_EngineerResponse GetAppUsers()
        {
            // A missing list becomes empty, as for the other list calls.
            SOLVEREX_EngineerResponse r = Post<SOLVEREX_EngineerResponse>("getEngineers", null);
            r.payload = r.payload ?? new List<SOLVEREX_Engineer>();
            return r;
        }

        public SOLVEREX_PostResponse CreateEngineerAccount(string given, string family, string mobile, string email)
        {
            return Post<SOLVEREX_PostResponse>("createEngineer", new { givenName = given, familyName = family, phoneNumber = mobile, email = email });
        }

        public SOLVEREX_PostResponse ResendEngineerAccount(string email)
        {
            return Post<SOLVEREX_PostResponse>("resendEngineer", new { email = email });
        }

        public SOLVEREX_PostResponse DisableEngineerAccount(string email)
        {
            return Post<SOLVEREX_PostResponse>("disableEngineer", new { email = email });
        }

        public SOLVEREX_PostResponse EnableEngineerAccount(string email)
        {
            return Post<SOLVEREX_PostResponse>("enableEngineer", new { email = email });
        }

        public SOLVEREX_PostResponse CreateSiteListing(string opRef, string name, string address, string address2, string city, string state, string zip, string iso)
        {
            return Post<SOLVEREX_PostResponse>("createSiteListing", new
            {
                operatorSiteReference = opRef,
                name = name,
                address = address,
                address2 = address2,
                city = city,
                state = state,
                zip = zip,
                iso = iso
            });
        }

        public SOLVEREX_PostResponse RemoveSiteListing(string opRef)
        {
            return Post<SOLVEREX_PostResponse>("removeSiteListing", new { operatorSiteReference = opRef });
        }

        public SOLVEREX_SettlementResponse GetSettlements(DateTime from, DateTime to)
        {
            SOLVEREX_SettlementResponse r = Post<SOLVEREX_SettlementResponse>("getSettlements", new { fromTimestamp = ToTimestamp(from), toTimestamp = ToTimestamp(to) });
            r.payload = r.payload ?? new List<SOLVEREX_SettlementData>();
            return r;
        }

        /// <summary>
        /// Returned as received: unlike the list calls, a missing payload is not replaced here, so
        /// callers must check it for null.
        /// </summary>
        public SOLVEREX_SettlementDetailResponse GetSettlementDetails(string settlementToken)
        {
            return Post<SOLVEREX_SettlementDetailResponse>("getSettlementDetails", new { settlementToken = settlementToken });
        }

        public SOLVEREX_AWPMachineTransactionResponse GetMachineTransactions(DateTime from, DateTime to, string serial)
        {
            // An empty serial asks for every machine.
            SOLVEREX_AWPMachineTransactionResponse r = Post<SOLVEREX_AWPMachineTransactionResponse>("getMachineTransactions", new { fromTimestamp = ToTimestamp(from), toTimestamp = ToTimestamp(to), manufacturersAwpSerialNumber = serial });
            // The payload, its transaction list and both totals are all filled in when missing, so
            // callers can read totals even after a failed call.
            r.payload = r.payload ?? new SOLVEREX_AWPTransactionPayload();
            r.payload.awpTransactions = r.payload.awpTransactions ?? new List<SOLVEREX_AWPTransactions>();
            r.payload.pageTotals = r.payload.pageTotals ?? new SOLVEREX_AWPTransactionTotals();
            r.payload.requestTotals = r.payload.requestTotals ?? new SOLVEREX_AWPTransactionTotals();
            return r;
        }
    }
}
