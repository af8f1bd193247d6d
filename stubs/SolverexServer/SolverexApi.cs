// STAND-IN for the SOLVEREX web API: does the work in memory, seeded from seed.json. The reply classes
// are the client's own (GARREVEL), so the JSON names are the same on both sides. Any non-empty
// Authorization header is accepted (the Cognito stand-in signs anyone in). Seed timestamps are days
// before now (any property named *timestamp*/*datetime*), turned into ms since 1970 at load.
// A machine's className is its type's without "Type" ("MultiplayPulseMachine": the details page
// shows prices for that one, add_machine tests the type's "MultiplayPulseMachineType").
using GARREVEL;
using GARREVEL.Serialise;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SolverexStandIn
{
    public class SolverexApi
    {
        private class Seed
        {
            public List<SOLVEREX_AWPType> types { get; set; }
            public List<SOLVEREX_Retailer> retailers { get; set; }
            public List<SOLVEREX_SLUData> slus { get; set; }
            public List<SOLVEREX_AWPMachine> machines { get; set; }
            public List<SOLVEREX_Engineer> engineers { get; set; }
            public List<JObject> transactions { get; set; }  // each also keeps the playerId behind it
            public List<SOLVEREX_SettlementData> settlements { get; set; }
            public Dictionary<string, SOLVEREX_SettlementDetailData> settlementDetails { get; set; }
        }

        private Seed data;
        private List<KeyValuePair<string, SOLVEREX_AWPTransactions>> transactions;
        private Dictionary<string, JObject> sites = new Dictionary<string, JObject>();

        private static long Now()
        {
            return (long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        public static SolverexApi Load(string seedFile)
        {
            JObject seed = JObject.Parse(File.ReadAllText(seedFile));
            long now = Now();
            foreach (JProperty p in seed.Descendants().OfType<JProperty>().ToList())
            {
                string name = p.Name.ToLowerInvariant();
                if ((name.Contains("timestamp") || name.Contains("datetime")) && (p.Value.Type == JTokenType.Float || p.Value.Type == JTokenType.Integer))
                    p.Value = now - (long)((double)p.Value * 86400000);
            }
            SolverexApi api = new SolverexApi { data = seed.ToObject<Seed>() };
            api.transactions = api.data.transactions.Select(t => new KeyValuePair<string, SOLVEREX_AWPTransactions>((string)t["playerId"], t.ToObject<SOLVEREX_AWPTransactions>())).ToList();
            return api;
        }

        private static string Fail(string operation, int code, string message)
        {
            return SOLVEREXJson.Write(new SOLVEREX_PostResponse { requestedOperation = operation, statusCode = code, statusMessage = message });
        }

        private static string Ok(string operation)
        {
            return SOLVEREXJson.Write(new SOLVEREX_PostResponse { requestedOperation = operation, statusCode = 0, statusMessage = "OK" });
        }

        public string Handle(string body, string authorization)
        {
            string op;
            JObject d;
            try
            {
                JObject request = JObject.Parse(body);
                op = (string)request["operation"];
                d = request["data"] as JObject ?? new JObject();
            }
            catch (Exception)
            {
                return Fail(null, 400, "Bad request");
            }
            if (string.IsNullOrEmpty(authorization))
                return Fail(op, 401, "Unauthorized: no Authorization header");
            lock (this)
                return Run(op, d);
        }

        private SOLVEREX_AWPMachine FindMachine(string serial, string type)
        {
            return data.machines.FirstOrDefault(m => m.manufacturersAwpSerialNumber == serial && m.machineTypeToken == type);
        }

        private SOLVEREX_SLUData LinkedSlu(string serial, string type)
        {
            return data.slus.FirstOrDefault(s => s.manufacturersAwpSerialNumber == serial && s.machineTypeToken == type);
        }

        private SOLVEREX_Engineer FindEngineer(string email)
        {
            return data.engineers.FirstOrDefault(e => string.Equals(e.email, email, StringComparison.OrdinalIgnoreCase));
        }

        private static void FreeSlu(SOLVEREX_SLUData slu)
        {
            slu.manufacturersAwpSerialNumber = null;
            slu.machineTypeToken = null;
            slu.operatorMachineReference = null;
            slu.machineDescription = null;
            slu.tpSluAwpLinkStartDatetime = null;
        }

        private string Run(string op, JObject d)
        {
            string serial = (string)d["manufacturersAwpSerialNumber"];
            string type = (string)d["machineTypeToken"];
            SOLVEREX_AWPMachine machine = FindMachine(serial, type);
            switch (op)
            {
                case "getMachines":
                    return SOLVEREXJson.Write(new SOLVEREX_AWPMachinesResponse { payload = data.machines });
                case "getAwpTypes":
                    return SOLVEREXJson.Write(new SOLVEREX_AWPTypesResponse { payload = data.types });
                case "getRetailers":
                    return SOLVEREXJson.Write(new SOLVEREX_RetailerResponse { payload = data.retailers });
                case "getSlus":
                    return SOLVEREXJson.Write(new SOLVEREX_SLUResponse { payload = data.slus, pageSize = data.slus.Count, totalResultSize = data.slus.Count });
                case "getEngineers":
                    return SOLVEREXJson.Write(new SOLVEREX_EngineerResponse { payload = data.engineers });

                case "createMachine":
                {
                    SOLVEREX_AWPType t = data.types.FirstOrDefault(x => x.machineTypeToken == type);
                    if (t == null || string.IsNullOrEmpty(serial))
                        return Fail(op, 400, "Unknown machine type or no serial number");
                    if (machine == null)
                    {
                        machine = new SOLVEREX_AWPMachine { manufacturersAwpSerialNumber = serial, machineTypeToken = type };
                        machine.requiresInitialRegistrationAuthorisation = t.defaultRequiresInitialRegistrationAuthorisation;
                        if (t.defaultRequiresInitialRegistrationAuthorisation == true)
                            machine.initialRegistrationAuthorisationState = "notAuthorised";
                        data.machines.Add(machine);
                    }
                    machine.machineDescription = t.awpTypeDescription;
                    machine.awpManufacturer = t.awpManufacturer;
                    machine.className = t.className.Replace("MachineType", "Machine");
                    machine.operatorMachineReference = (string)d["operatorMachineReference"];
                    machine.machineNotes = (string)d["machineNotes"];
                    machine.retailerName = data.retailers.FirstOrDefault(r => r.retailerToken == (string)d["retailerToken"])?.retailerName;
                    machine.retailerSite = (string)d["retailerSite"];
                    machine.gbgMachineMacAddress = (string)d["gbgMachineMacAddress"];
                    machine.operatorMachineMetadata = (string)d["operatorMachineMetadata"];
                    if ((int?)d["priceOfPlay"] != null)
                        machine.priceOfPlay = (int?)d["priceOfPlay"];
                    if ((int?)d["cashPriceOfPlay"] != null)
                        machine.cashPriceOfPlay = (int?)d["cashPriceOfPlay"];
                    SOLVEREX_SLUData linked = LinkedSlu(serial, type);
                    if (linked != null)
                        linked.operatorMachineReference = machine.operatorMachineReference;
                    return Ok(op);
                }

                case "updateMachineSerial":
                {
                    string newSerial = (string)d["newManufacturersAwpSerialNumber"];
                    string newType = (string)d["newMachineTypeToken"];
                    SOLVEREX_AWPType t = data.types.FirstOrDefault(x => x.machineTypeToken == newType);
                    if (machine == null)
                        return Fail(op, 404, "Machine not found");
                    if (t == null || string.IsNullOrEmpty(newSerial) || FindMachine(newSerial, newType) != null)
                        return Fail(op, 409, "The new serial number and type are not available");
                    SOLVEREX_SLUData linked = LinkedSlu(serial, type);
                    machine.manufacturersAwpSerialNumber = newSerial;
                    machine.machineTypeToken = newType;
                    machine.machineDescription = t.awpTypeDescription;
                    machine.awpManufacturer = t.awpManufacturer;
                    machine.className = t.className.Replace("MachineType", "Machine");
                    if (linked != null)
                    {
                        linked.manufacturersAwpSerialNumber = newSerial;
                        linked.machineTypeToken = newType;
                        linked.machineDescription = t.awpTypeDescription;
                    }
                    return Ok(op);
                }

                case "removeMachine":
                {
                    if (machine == null)
                        return Fail(op, 404, "Machine not found");
                    SOLVEREX_SLUData linked = LinkedSlu(serial, type);
                    if (linked != null)
                        FreeSlu(linked);
                    data.machines.Remove(machine);
                    return Ok(op);
                }

                case "connectSlu":
                {
                    SOLVEREX_SLUData slu = data.slus.FirstOrDefault(s => s.tpSluSerialNumber == (string)d["tpSluSerialNumber"]);
                    if (slu == null || machine == null || slu.manufacturersAwpSerialNumber != null || machine.tpSluSerialNumber != "")
                        return Fail(op, 409, "The SLU is not free or the machine is not found or already has an SLU");
                    long now = Now();
                    slu.manufacturersAwpSerialNumber = serial;
                    slu.machineTypeToken = type;
                    slu.operatorMachineReference = machine.operatorMachineReference;
                    slu.machineDescription = machine.machineDescription;
                    slu.tpSluAwpLinkStartDatetime = now;
                    machine.tpSluSerialNumber = slu.tpSluSerialNumber;
                    machine.tpSluAwpLinkStartDatetime = now;
                    return Ok(op);
                }

                case "removeSlu":
                {
                    SOLVEREX_SLUData slu = LinkedSlu(serial, type);
                    if (slu == null || machine == null || slu.tpSluSerialNumber != (string)d["tpSluSerialNumber"])
                        return Fail(op, 404, "The SLU is not connected to this machine");
                    FreeSlu(slu);
                    machine.tpSluSerialNumber = null;
                    machine.tpSluAwpLinkStartDatetime = null;
                    return Ok(op);
                }

                case "enableGbg":
                    if (machine == null)
                        return Fail(op, 404, "Machine not found");
                    if ((bool?)d["disable"] == true)
                        machine.initialRegistrationAuthorisationState = "notAuthorised";
                    else if (machine.initialRegistrationAuthorisationState == "requestedAuthorisation")
                        machine.initialRegistrationAuthorisationState = "grantedAuthorisation";
                    else
                        return Fail(op, 409, "This games machine is not currently requesting authorisation");
                    return Ok(op);

                case "createEngineer":
                {
                    string email = (string)d["email"];
                    if (string.IsNullOrEmpty(email) || FindEngineer(email) != null)
                        return Fail(op, 409, "An account with this email already exists");
                    data.engineers.Add(new SOLVEREX_Engineer { email = email, givenName = (string)d["givenName"], familyName = (string)d["familyName"], phoneNumber = (string)d["phoneNumber"], isEnabled = true });
                    return Ok(op);
                }

                case "resendEngineer":
                case "disableEngineer":
                case "enableEngineer":
                {
                    SOLVEREX_Engineer engineer = FindEngineer((string)d["email"]);
                    if (engineer == null)
                        return Fail(op, 404, "Account not found");
                    if (op != "resendEngineer")
                        engineer.isEnabled = op == "enableEngineer";
                    return Ok(op);
                }

                case "createSiteListing":
                {
                    string reference = (string)d["operatorSiteReference"];
                    if (string.IsNullOrEmpty(reference))
                        return Fail(op, 400, "No site reference");
                    sites[reference] = d;
                    return Ok(op);
                }

                case "removeSiteListing":
                    if (!sites.Remove((string)d["operatorSiteReference"] ?? ""))
                        return Fail(op, 404, "Site listing not found");
                    return Ok(op);

                case "getSettlements":
                {
                    long from = (long)d["fromTimestamp"], to = (long)d["toTimestamp"];
                    List<SOLVEREX_SettlementData> list = data.settlements.Where(s => s.settlementProcessTimestamp >= from && s.settlementProcessTimestamp <= to).ToList();
                    return SOLVEREXJson.Write(new SOLVEREX_SettlementResponse { payload = list, pageSize = list.Count, totalResultSize = list.Count });
                }

                case "getSettlementDetails":
                {
                    SOLVEREX_SettlementDetailData details;
                    if (!data.settlementDetails.TryGetValue((string)d["settlementToken"] ?? "", out details))
                        return Fail(op, 404, "Settlement not found");
                    return SOLVEREXJson.Write(new SOLVEREX_SettlementDetailResponse { payload = details });
                }

                case "getMachineTransactions":
                {
                    long from = (long)d["fromTimestamp"], to = (long)d["toTimestamp"];
                    List<KeyValuePair<string, SOLVEREX_AWPTransactions>> found = transactions.Where(t => t.Value.timeStamp >= from && t.Value.timeStamp <= to
                        && (string.IsNullOrEmpty(serial) || t.Value.manufacturersAwpSerialNumber == serial)).ToList();
                    List<SOLVEREX_AWPTransactions> list = found.Select(t => t.Value).ToList();
                    SOLVEREX_AWPTransactionTotals totals = new SOLVEREX_AWPTransactionTotals
                    {
                        totalDepositAmount = list.Where(t => t.transactionType == "deposit").Sum(t => t.amount ?? 0),
                        totalDepositAwardAmount = list.Where(t => t.transactionType == "deposit").Sum(t => t.awardAmount ?? 0),
                        totalWithdrawalAmount = list.Where(t => t.transactionType == "withdrawal").Sum(t => t.amount ?? 0),
                        totalWithdrawalAwardAmount = list.Where(t => t.transactionType == "withdrawal").Sum(t => t.awardAmount ?? 0)
                    };
                    return SOLVEREXJson.Write(new SOLVEREX_AWPMachineTransactionResponse
                    {
                        pageSize = list.Count,
                        totalResultSize = list.Count,
                        payload = new SOLVEREX_AWPTransactionPayload
                        {
                            awpTransactions = list,
                            pageTotals = totals,
                            requestTotals = totals,
                            distinctPlayerAccounts = found.Select(t => t.Key).Distinct().Count()
                        }
                    });
                }
            }
            return Fail(op, 400, "Unknown operation");
        }
    }
}
