using GARREVEL;
using SolverexStandIn;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace SOLVEREX.Tests
{
    // Starts the SOLVEREX API stand-in in-process on a free loopback port.
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// Base address with its trailing slash, handed to each controller as its API endpoint.
        /// </summary>
        public readonly string Url;
        private readonly StandInServer server;

        public ServerFixture()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = StandInServer.Start(new ServerOptions { Port = port, VendorPort = 0, FeedPort = 0 });
            Url = "http://127.0.0.1:" + port + "/";
        }

        /// <summary>
        /// Closes the listeners; xUnit calls this once, after all tests of the class have run.
        /// </summary>
        public void Dispose()
        {
            server.Dispose();
        }
    }

    // Each job of the app through GARREVEL.SOLVEREXController against the running stand-in.
    public class SOLVEREXControllerTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture fixture;

        /// <summary>
        /// xUnit builds one ServerFixture per test class and hands it to every test instance, so
        /// changes made by one test are visible to the rest.
        /// </summary>
        public SOLVEREXControllerTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private SOLVEREXController SignedIn()
        {
            SOLVEREXController c = new SOLVEREXController("operator", "secret", "eu-west-2_test", "client", fixture.Url);
            Assert.True(c.Validate().Result);
            return c;
        }

        /// <summary>
        /// Adds the first 10 hex digits of a new GUID, so "T-" becomes "T-" plus 10 characters,
        /// keeping keys distinct across tests that share one server.
        /// </summary>
        private static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>
        /// Matches on serial only, whatever the type token; SingleOrDefault gives null when no
        /// machine has the serial and throws if two do.
        /// </summary>
        private static SOLVEREX_AWPMachine Find(SOLVEREXController c, string serial)
        {
            return c.GetMachinesList().payload.SingleOrDefault(m => m.manufacturersAwpSerialNumber == serial);
        }

        private static string NewMachine(SOLVEREXController c, string type = "TYP-CLASSIC")
        {
            string serial = Unique("T-");
            Assert.Equal(0, c.CreateMachine(serial, type, "OP-" + serial, "notes", "RET-002", "Site", "02:00:00:00:00:09", 100, 120, "").statusCode);
            return serial;
        }

        private static string FreeSlu(SOLVEREXController c)
        {
            return c.GetSLUList().payload.First(s => s.manufacturersAwpSerialNumber == null).tpSluSerialNumber;
        }

        [Fact]
        public void SignInGivesASessionAndListsAreFilled()
        {
            SOLVEREXController c = SignedIn();
            Assert.True(c.AuthenticatedSession());
            Assert.False(string.IsNullOrEmpty(c.token));

            Assert.NotEmpty(c.GetMachinesList().payload);
            Assert.Contains(c.GetAWPTypesList().payload, t => t.className == "MultiplayPulseMachineType");
            Assert.NotEmpty(c.GetRetailerList().payload);
            Assert.Contains(c.GetSLUList().payload, s => s.manufacturersAwpSerialNumber == null);
            Assert.NotEmpty(c.GetAppUsers().payload);
        }

        /// <summary>
        /// createMachine on an existing serial and type updates that machine in place. Prices are
        /// overwritten only when the request carries them, so the second call, which passes none,
        /// leaves 100 and 120. The className comes from the type's "MultiplayPulseMachineType" with
        /// "MachineType" replaced by "Machine".
        /// </summary>
        [Fact]
        public void CreateMachineThenEditKeepsPrices()
        {
            SOLVEREXController c = SignedIn();
            string serial = NewMachine(c, "TYP-PULSE-5");
            SOLVEREX_AWPMachine m = Find(c, serial);
            Assert.Equal("Station Arcade", m.retailerName);
            Assert.Equal("Pulse Multiplay 5", m.machineDescription);
            Assert.Equal("MultiplayPulseMachine", m.className);
            Assert.Equal("notAuthorised", m.initialRegistrationAuthorisationState);

            Assert.Equal(0, c.CreateMachine(serial, "TYP-PULSE-5", "OP-NEW", "edited", "RET-001", "Bar", "02:00:00:00:00:10", "").statusCode);
            m = Find(c, serial);
            Assert.Equal("OP-NEW", m.operatorMachineReference);
            Assert.Equal("edited", m.machineNotes);
            Assert.Equal("The Red Lion", m.retailerName);
            Assert.Equal(100, m.priceOfPlay);
            Assert.Equal(120, m.cashPriceOfPlay);
        }

        /// <summary>
        /// updateMachineSerial moves the machine and its linked SLU to the new serial and type, and
        /// takes the description from the new type. The old key then finds no machine, so a second
        /// re-key from it fails with 404. Removing the renamed machine at the end returns its SLU
        /// to the free pool.
        /// </summary>
        [Fact]
        public void ReKeySerialMovesTheMachineAndItsSlu()
        {
            SOLVEREXController c = SignedIn();
            string serial = NewMachine(c);
            string slu = FreeSlu(c);
            Assert.Equal(0, c.ConnectSLU(slu, serial, "TYP-CLASSIC", "OP-" + serial).statusCode);

            string renamed = Unique("R-");
            Assert.Equal(0, c.UpdateMachineSerial(serial, "TYP-CLASSIC", "OP-" + serial, renamed, "TYP-ROULETTE").statusCode);
            Assert.Null(Find(c, serial));
            Assert.Equal("Roulette Deluxe", Find(c, renamed).machineDescription);
            Assert.Equal(renamed, c.GetSLUList().payload.Single(s => s.tpSluSerialNumber == slu).manufacturersAwpSerialNumber);

            Assert.NotEqual(0, c.UpdateMachineSerial(serial, "TYP-CLASSIC", "OP-" + serial, Unique("X-"), "TYP-CLASSIC").statusCode);
            Assert.Equal(0, c.RemoveMachine(renamed, "TYP-ROULETTE").statusCode);
        }

        /// <summary>
        /// removeMachine clears the linked SLU's machine fields, so the SLU reads as free again.
        /// </summary>
        [Fact]
        public void RemoveMachineFreesItsSlu()
        {
            SOLVEREXController c = SignedIn();
            string serial = NewMachine(c);
            string slu = FreeSlu(c);
            Assert.Equal(0, c.ConnectSLU(slu, serial, "TYP-CLASSIC", "OP-" + serial).statusCode);

            Assert.Equal(0, c.RemoveMachine(serial, "TYP-CLASSIC").statusCode);
            Assert.Null(Find(c, serial));
            Assert.Null(c.GetSLUList().payload.Single(s => s.tpSluSerialNumber == slu).manufacturersAwpSerialNumber);
        }

        /// <summary>
        /// connectSlu refuses a machine that already has an SLU, so the second connect fails even
        /// though it names a free SLU. After RemoveSLU, the SLU is unlinked again.
        /// </summary>
        [Fact]
        public void ConnectAndRemoveSlu()
        {
            SOLVEREXController c = SignedIn();
            string serial = NewMachine(c);
            string slu = FreeSlu(c);

            Assert.Equal(0, c.ConnectSLU(slu, serial, "TYP-CLASSIC", "OP-" + serial).statusCode);
            SOLVEREX_AWPMachine m = Find(c, serial);
            Assert.Equal(slu, m.tpSluSerialNumber);
            Assert.NotNull(m.connected);
            Assert.NotEqual(0, c.ConnectSLU(FreeSlu(c), serial, "TYP-CLASSIC", "OP-" + serial).statusCode);

            Assert.Equal(0, c.RemoveSLU(slu, serial, "TYP-CLASSIC", "OP-" + serial).statusCode);
            Assert.Equal("", Find(c, serial).tpSluSerialNumber);
            Assert.Null(c.GetSLUList().payload.Single(s => s.tpSluSerialNumber == slu).manufacturersAwpSerialNumber);
        }

        /// <summary>
        /// Needs exactly one seeded machine in requestedAuthorisation. Granting moves it to
        /// grantedAuthorisation, so a second grant gets the 409 message. disable=true sets
        /// notAuthorised from any state.
        /// </summary>
        [Fact]
        public void GbgGrantRefuseAndDisable()
        {
            SOLVEREXController c = SignedIn();
            SOLVEREX_AWPMachine m = c.GetMachinesList().payload.Single(x => x.initialRegistrationAuthorisationState == "requestedAuthorisation");

            Assert.Equal(0, c.EnableGBG(m.manufacturersAwpSerialNumber, m.machineTypeToken, m.operatorMachineReference, false).statusCode);
            Assert.Equal(2, Find(c, m.manufacturersAwpSerialNumber).gbgStatus);

            SOLVEREX_PostResponse refused = c.EnableGBG(m.manufacturersAwpSerialNumber, m.machineTypeToken, m.operatorMachineReference, false);
            Assert.NotEqual(0, refused.statusCode);
            Assert.Contains("This games machine is not currently requesting authorisation", refused.statusMessage);

            Assert.Equal(0, c.EnableGBG(m.manufacturersAwpSerialNumber, m.machineTypeToken, m.operatorMachineReference, true).statusCode);
            Assert.Equal("notAuthorised", Find(c, m.manufacturersAwpSerialNumber).initialRegistrationAuthorisationState);
        }

        /// <summary>
        /// Engineer e-mails are matched case-insensitively, so a repeat create fails with 409.
        /// Resend only checks that the account exists, so an unknown e-mail fails with 404.
        /// </summary>
        [Fact]
        public void AppUsersCreateDisableEnableResend()
        {
            SOLVEREXController c = SignedIn();
            string email = Unique("eng") + "@example.com";
            Assert.Equal(0, c.CreateEngineerAccount("Jo", "Bloggs", "07700900123", email).statusCode);
            Assert.True(c.GetAppUsers().payload.Single(e => e.email == email).isEnabled);
            Assert.NotEqual(0, c.CreateEngineerAccount("Jo", "Again", "07700900124", email).statusCode);

            Assert.Equal(0, c.DisableEngineerAccount(email).statusCode);
            Assert.False(c.GetAppUsers().payload.Single(e => e.email == email).isEnabled);
            Assert.Equal(0, c.EnableEngineerAccount(email).statusCode);
            Assert.True(c.GetAppUsers().payload.Single(e => e.email == email).isEnabled);
            Assert.Equal(0, c.ResendEngineerAccount(email).statusCode);
            Assert.NotEqual(0, c.ResendEngineerAccount(Unique("nobody") + "@example.com").statusCode);
        }

        /// <summary>
        /// Listings are keyed by operatorSiteReference; once removed, a second removal finds
        /// nothing and fails with 404.
        /// </summary>
        [Fact]
        public void SiteListingCreateAndRemove()
        {
            SOLVEREXController c = SignedIn();
            string reference = Unique("SITE-");
            Assert.Equal(0, c.CreateSiteListing(reference, "The Anchor", "1 Quay St", "", "Porttown", "Shire", "AB1 2CD", "GB").statusCode);
            Assert.Equal(0, c.RemoveSiteListing(reference).statusCode);
            Assert.NotEqual(0, c.RemoveSiteListing(reference).statusCode);
        }

        /// <summary>
        /// Seed timestamps are days before now, turned into milliseconds at load, so these ranges
        /// are relative to the test run. The range check includes both ends. An unknown settlement
        /// token gives 404.
        /// </summary>
        [Fact]
        public void SettlementsByRangeAndDetails()
        {
            SOLVEREXController c = SignedIn();
            SOLVEREX_SettlementResponse all = c.GetSettlements(DateTime.Now.AddDays(-30), DateTime.Now);
            Assert.Equal(2, all.payload.Count);
            Assert.Single(c.GetSettlements(DateTime.Now.AddDays(-5), DateTime.Now).payload);

            SOLVEREX_SettlementDetailResponse d = c.GetSettlementDetails(all.payload[0].settlementToken);
            Assert.Equal(0, d.statusCode);
            Assert.Equal(all.payload[0].settlementToken, d.payload.parameters.settlementToken);
            Assert.NotEmpty(d.payload.transactions);
            Assert.NotEmpty(d.payload.slus);
            Assert.NotEmpty(d.payload.meters);
            Assert.NotNull(d.payload.totals);
            Assert.NotEqual(0, c.GetSettlementDetails("STL-UNKNOWN").statusCode);
        }

        /// <summary>
        /// An empty serial selects every machine. Each total sums amount or awardAmount per
        /// transaction type, counting null as 0, and requestTotals is the same object as
        /// pageTotals. distinctPlayerAccounts counts the distinct playerIds the seed keeps beside
        /// each transaction. A range two to three years back is expected to hold none.
        /// </summary>
        [Fact]
        public void TakingsByRangeWithTotalsAndPlayers()
        {
            SOLVEREXController c = SignedIn();
            SOLVEREX_AWPMachineTransactionResponse r = c.GetMachineTransactions(DateTime.Now.AddDays(-30), DateTime.Now, "");
            Assert.Equal(0, r.statusCode);
            var deposits = r.payload.awpTransactions.Where(t => t.transactionType == "deposit").ToList();
            var withdrawals = r.payload.awpTransactions.Where(t => t.transactionType == "withdrawal").ToList();
            Assert.NotEmpty(deposits);
            Assert.NotEmpty(withdrawals);
            Assert.Equal(deposits.Sum(t => t.amount), r.payload.requestTotals.totalDepositAmount);
            Assert.Equal(deposits.Sum(t => t.awardAmount), r.payload.requestTotals.totalDepositAwardAmount);
            Assert.Equal(withdrawals.Sum(t => t.amount), r.payload.requestTotals.totalWithdrawalAmount);
            Assert.Equal(withdrawals.Sum(t => t.awardAmount), r.payload.requestTotals.totalWithdrawalAwardAmount);
            Assert.Equal(5, r.payload.distinctPlayerAccounts);

            SOLVEREX_AWPMachineTransactionResponse none = c.GetMachineTransactions(DateTime.Now.AddYears(-3), DateTime.Now.AddYears(-2), "");
            Assert.Empty(none.payload.awpTransactions);
            Assert.Equal(0, none.payload.distinctPlayerAccounts);
        }

        /// <summary>
        /// The port is released before use, so nothing listens on it. The test expects Validate to
        /// succeed regardless, and each later call to come back with a non-zero status, a message
        /// and an empty, non-null payload instead of throwing.
        /// </summary>
        [Fact]
        public async Task UnreachableServerFailsWithoutThrowing()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int closed = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            SOLVEREXController c = new SOLVEREXController("operator", "secret", "pool", "client", "http://127.0.0.1:" + closed + "/");
            Assert.True(await c.Validate());

            SOLVEREX_AWPMachinesResponse machines = c.GetMachinesList();
            Assert.NotEqual(0, machines.statusCode);
            Assert.False(string.IsNullOrEmpty(machines.statusMessage));
            Assert.Empty(machines.payload);
            Assert.Empty(c.GetMachineTransactions(DateTime.Now.AddDays(-7), DateTime.Now, "").payload.awpTransactions);
            Assert.NotEqual(0, c.CreateEngineerAccount("a", "b", "c", "d@example.com").statusCode);
        }

        /// <summary>
        /// Without Validate there is no session; the test expects the request to fail with a
        /// non-zero status and an empty payload.
        /// </summary>
        [Fact]
        public void RequestWithoutSignInIsRefused()
        {
            SOLVEREXController c = new SOLVEREXController("operator", "secret", "pool", "client", fixture.Url);
            Assert.False(c.AuthenticatedSession());
            SOLVEREX_SLUResponse r = c.GetSLUList();
            Assert.NotEqual(0, r.statusCode);
            Assert.Empty(r.payload);
        }
    }
}
