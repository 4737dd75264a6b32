/*
 * Drives the POSLink2 library's Terminal against a StandInTerminal on loopback and checks how each
 * job family's request is sent and its reply parsed. The constructor gives each test a
 * TCP-connected Terminal on the StandInTerminal's port, and Dispose closes that StandInTerminal
 * afterwards. Some tests open their own loopback TcpListener or TLS listener instead, to capture
 * the raw frame the library writes, to feed it a reply in pieces, or to cut the exchange short.
 * The assembly attribute turns off parallel runs, so only one test at a time goes through the
 * object returned by GetPOSLink2.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PaxTerminal;
using POSLink2;
using POSLink2.Batch;
using POSLink2.CommSetting;
using POSLink2.Const;
using POSLink2.Device;
using POSLink2.Form.Requests;
using POSLink2.FullIntegration;
using POSLink2.Manage;
using POSLink2.Payload;
using POSLink2.Ped;
using POSLink2.Report;
using POSLink2.Transaction;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace POSLink2Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with its own
    /// StandInTerminal; the batch test relies on this when it expects the first close to carry
    /// batch number 1.
    /// </summary>
    public class TerminalJobTests : IDisposable
    {
        /// <summary>
        /// Tests read its Port and its Commands list of received command codes, and may set
        /// DeclineAmount before sending a sale.
        /// </summary>
        private readonly StandInTerminal pax = new StandInTerminal();
        private readonly Terminal terminal;

        public TerminalJobTests()
        {
            // Logging is set before the first GetTerminal call, so no Terminal made in these tests
            // writes logs.
            POSLink2.POSLink2.GetPOSLink2().SetLogSetting(new LogSetting { Enabled = false });
            // The last argument is 10000 here and is lowered to 3000 or 5000 only in tests that
            // expect no complete reply.
            terminal = Connect(new TcpSetting("127.0.0.1", pax.Port, 10000));
        }

        public void Dispose() => pax.Dispose();

        /// <summary>
        /// Each call returns a Terminal for the given setting; TCP, HTTP and HTTPS settings all
        /// pass through here.
        /// </summary>
        private static Terminal Connect(CommSetting setting) => POSLink2.POSLink2.GetPOSLink2().GetTerminal(setting);

        /// <summary>
        /// Sends a sale for the amount string with EcrRefNum "77" and returns the parsed reply for
        /// the caller to judge; a null on uses the constructor's TCP terminal, which lets the HTTP
        /// and HTTPS tests reuse this helper.
        /// </summary>
        private DoCreditRsp CreditSale(string cents, Terminal on = null)
        {
            var request = new DoCreditReq { TransactionType = TransType.Sale };
            request.AmountInformation.TransactionAmount = cents;
            request.TraceInformation.EcrRefNum = "77";
            // Code Ok only means the exchange completed: the decline test still passes through
            // here, then finds response code 000100 in the reply.
            Assert.Equal(ExecutionResult.Code.Ok, (on ?? terminal).Transaction.DoCredit(request, out DoCreditRsp response).GetErrorCode());
            return response;
        }

        [Fact]
        public void CreditSaleIsApprovedForTheAmountAsked()
        {
            DoCreditRsp response = CreditSale("1250");

            // The reply echoes the amount and EcrRefNum "77" from the request; account "1111" and
            // the auth code come from the StandInTerminal.
            Assert.Equal("000000", response.ResponseCode);
            Assert.Equal(TransType.Sale, response.TransactionType);
            Assert.Equal("1250", response.AmountInformation.ApproveAmount);
            Assert.NotEmpty(response.HostInformation.AuthCode);
            Assert.Equal(response.HostInformation.HostRefNum, response.TraceInformation.RefNum);
            Assert.Equal("77", response.TraceInformation.EcrRefNum);
            Assert.Equal("1111", response.AccountInformation.Account);
        }

        // What a terminal on the port reads of a credit sale with commercial card info: the shipping fields follow the line items.
        [Fact]
        public void CreditSaleSendsTheShippingOfItsCommercialInfo()
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint when
            // connecting.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var sent = Task.Run(() =>
            {
                using TcpClient client = listener.AcceptTcpClient();
                var frame = new StringBuilder();
                var buffer = new byte[4096];
                // Keeps reading until an ETX byte (0x03) has arrived, so a frame that reaches the
                // socket in several pieces is still captured whole.
                while (!frame.ToString().Contains('\u0003'))
                    frame.Append(Encoding.ASCII.GetString(buffer, 0, client.Client.Receive(buffer)));
                return frame.ToString();
            });
            var request = new DoCreditReq { TransactionType = TransType.Sale };
            request.AmountInformation.TransactionAmount = "100";
            request.CommercialInformation.PoNumber = "PO7";
            request.CommercialInformation.ShippingCompany = "UPS";
            request.CommercialInformation.ShippingTrackingNumber = "1Z99";
            request.CommercialInformation.AdditionalFees = "250";
            // The listener never replies, so DoCredit's outcome is discarded; only the frame
            // captured by the background task is checked.
            Connect(new TcpSetting("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 3000)).Transaction.DoCredit(request, out _);
            listener.Stop();

            // Sixteen 0x1F separators after "PO7" leave fifteen empty commercial fields before the
            // shipping company; then tracking number and additional fees follow, each after one
            // more separator.
            Assert.Contains("PO7" + new string('\u001F', 16) + "UPS\u001F1Z99\u001F250", sent.Result);
        }

        [Fact]
        public void DebitSaleIsApproved()
        {
            var request = new DoDebitReq { TransactionType = TransType.Sale };
            request.AmountInformation.TransactionAmount = "500";
            terminal.Transaction.DoDebit(request, out DoDebitRsp response);

            Assert.Equal("000000", response.ResponseCode);
            Assert.Equal("500", response.AmountInformation.ApproveAmount);
        }

        [Fact]
        public void EbtBalanceInquiryReturnsTheBalances()
        {
            // An inquiry carries no amount; 10000 and 5000 are the fixed balances the
            // StandInTerminal reports.
            terminal.Transaction.DoEbt(new DoEbtReq { TransactionType = TransType.Inquiry }, out DoEbtRsp response);

            Assert.Equal("000000", response.ResponseCode);
            Assert.Equal("10000", response.AmountInformation.Balance1);
            Assert.Equal("5000", response.AmountInformation.Balance2);
        }

        [Fact]
        public void GiftRedeemIsApproved()
        {
            var request = new DoGiftReq { TransactionType = TransType.Sale };
            request.AmountInformation.TransactionAmount = "300";
            terminal.Transaction.DoGift(request, out DoGiftRsp response);

            Assert.Equal("000000", response.ResponseCode);
            Assert.Equal("300", response.AmountInformation.ApproveAmount);
        }

        [Fact]
        public void LoyaltyRedeemIsApproved()
        {
            var request = new DoLoyaltyReq { TransactionType = TransType.Sale };
            request.AmountInformation.TransactionAmount = "120";
            terminal.Transaction.DoLoyalty(request, out DoLoyaltyRsp response);

            Assert.Equal("000000", response.ResponseCode);
            Assert.Equal("120", response.AmountInformation.ApproveAmount);
        }

        [Fact]
        public void CashSaleReadsTheTraceWithoutAccountField()
        {
            var request = new DoCashReq { TransactionType = TransType.Sale };
            request.AmountInformation.TransactionAmount = "999";
            request.TraceInformation.EcrRefNum = "5";
            // EcrRefNum "5" coming back in the reply shows the trace group was located in the cash
            // reply.
            terminal.Transaction.DoCash(request, out DoCashRsp response);

            Assert.Equal("000000", response.ResponseCode);
            Assert.Equal("999", response.AmountInformation.ApproveAmount);
            Assert.Equal("5", response.TraceInformation.EcrRefNum);
        }

        [Fact]
        public void CheckSaleReadsTheTraceAfterTheCheckField()
        {
            var request = new DoCheckReq { TransactionType = TransType.Sale };
            request.AmountInformation.TransactionAmount = "4500";
            request.TraceInformation.EcrRefNum = "6";
            // As with cash, the echoed "6" shows the trace group was found in the check reply.
            terminal.Transaction.DoCheck(request, out DoCheckRsp response);

            Assert.Equal("000000", response.ResponseCode);
            Assert.Equal("6", response.TraceInformation.EcrRefNum);
        }

        [Fact]
        public void BatchCloseTotalsTheApprovedTransactionsAndStartsANewBatch()
        {
            // Approved so far: a 1000 sale and a 700 sale; the 700 sale is then voided through its
            // HostRefNum, and a 250 return follows.
            CreditSale("1000");
            string voided = CreditSale("700").HostInformation.HostRefNum;
            var voidRequest = new DoCreditReq { TransactionType = TransType.VoidSale };
            voidRequest.TraceInformation.OrigRefNum = voided;
            terminal.Transaction.DoCredit(voidRequest, out _);
            var refund = new DoCreditReq { TransactionType = TransType.Return };
            refund.AmountInformation.TransactionAmount = "250";
            terminal.Transaction.DoCredit(refund, out _);

            Assert.Equal(ExecutionResult.Code.Ok, terminal.Batch.BatchClose(new BatchCloseReq(), out BatchCloseRsp first).GetErrorCode());
            // A second close right after the first shows the totals were cleared and the batch
            // number moved on.
            terminal.Batch.BatchClose(new BatchCloseReq(), out BatchCloseRsp second);

            Assert.Equal("000000", first.ResponseCode);
            // Two counted transactions (the 1000 sale and the 250 return) and 1000 − 250 = 750;
            // the voided 700 sale appears in neither total.
            Assert.Equal("2=0=0=0=0=0=0", first.TotalCount);
            Assert.Equal("750=0=0=0=0=0=0", first.TotalAmount);
            Assert.Equal("1", first.HostInformation.BatchNumber);
            Assert.Equal("0=0=0=0=0=0=0", second.TotalCount);
            Assert.Equal("2", second.HostInformation.BatchNumber);
        }

        [Fact]
        public void LocalTotalReportSplitsTheTotalsPerTender()
        {
            CreditSale("1500");
            // Only one credit sale of 1500 exists, so the credit totals hold it and the check
            // totals stay at zero.
            var request = new LocalTotalReportReq { EdcType = EdcType.All };
            terminal.Report.LocalTotalReport(request, out LocalTotalReportRsp response);

            Assert.Equal("000000", response.ResponseCode);
            Assert.Equal(EdcType.All, response.EdcType);
            Assert.Equal("1", response.Totals.CreditTotals.SaleCount);
            Assert.Equal("1500", response.Totals.CreditTotals.SaleAmount);
            Assert.Equal("0", response.Totals.CheckTotals.SaleCount);
        }

        [Fact]
        public void InitReadsTheTerminalIdentity()
        {
            terminal.Manage.Init(out InitRsp response);

            Assert.Equal("000000", response.ResponseCode);
            // Serial number and model name are the values the StandInTerminal answers with.
            Assert.Equal("0820000001", response.Sn);
            Assert.Equal("A920", response.ModelName);
        }

        [Fact]
        public void FormShowMessageIsSentAsA10()
        {
            // This test and the Printer, GetPinBlock and GetPedInfo tests check which command code
            // reached the StandInTerminal, through pax.Commands.
            terminal.Form.ShowMessage(new ShowMessageReq { Title = "Total", DisplayMessage1 = "12.50" }, out var response);

            Assert.Equal("000000", response.ResponseCode);
            Assert.Contains("A10", pax.Commands);
        }

        [Fact]
        public void DevicePrintIsSentAsA60()
        {
            terminal.Device.Printer.Print(new PrinterReq { PrintData = "Thank you" }, out PrinterRsp response);

            Assert.Equal("000000", response.ResponseCode);
            Assert.Contains("A60", pax.Commands);
        }

        [Fact]
        public void FullIntegrationGetPinBlockIsSentAsA28()
        {
            var request = new GetPinBlockReq { AccountNumber = "4111111111111111", EdcType = EdcType.Debit };
            terminal.FullIntegration.GetPinBlock(request, out GetPinBlockRsp response);

            Assert.Equal("000000", response.ResponseCode);
            Assert.Contains("A28", pax.Commands);
        }

        [Fact]
        public void PedGetPedInfoIsSentAsA86()
        {
            terminal.Ped.GetPedInfo(new GetPedInfoReq { KeyType = "1" }, out GetPedInfoRsp response);

            Assert.Equal("000000", response.ResponseCode);
            Assert.Contains("A86", pax.Commands);
        }

        [Fact]
        public void PayloadTravelsBase64BothWays()
        {
            terminal.Payload.DoPayload(new PayloadReq { Payload = "<xml>ping</xml>" }, out PayloadRsp response);

            Assert.Equal("000000", response.ResponseCode);
            // The reply payload equals the request text, so any encoding applied on the wire is
            // undone on both ends.
            Assert.Equal("<xml>ping</xml>", response.Payload);
        }

        [Fact]
        public void RawHttpModeCarriesTheSameSale()
        {
            // Same port as the TCP terminal, reached through the HTTP setting; CreditSale then
            // runs the identical sale over it.
            Terminal http = Connect(new HttpSetting("127.0.0.1", pax.Port, 10000));

            DoCreditRsp response = CreditSale("880", http);

            Assert.Equal("000000", response.ResponseCode);
            Assert.Equal("880", response.AmountInformation.ApproveAmount);
        }

        // A terminal that speaks the library's HTTPS mode: a loopback TLS listener with a self-signed certificate, serving one connection.
        private static (int Port, Task Served) TlsTerminal(Action<SslStream> serve)
        {
            // Starts a loopback listener on an OS-chosen port; the background task makes a
            // 2048-bit RSA key and a self-signed certificate valid from a day before to a day
            // after now, accepts one client, completes the TLS handshake as server and hands the
            // stream to serve.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var served = Task.Run(() =>
            {
                using RSA key = RSA.Create(2048);
                using X509Certificate2 certificate = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                    .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
                using TcpClient client = listener.AcceptTcpClient();
                // Stopping right after the first accept means only this one connection is ever
                // served.
                listener.Stop();
                using var tls = new SslStream(client.GetStream());
                tls.AuthenticateAsServer(certificate);
                serve(tls);
            });
            // The listener is started before returning, so the port is known at once; callers Wait
            // on the task so any exception thrown in serve surfaces in the test.
            return (((IPEndPoint)listener.LocalEndpoint).Port, served);
        }

        // The stand-in's answer comes over TLS in three writes: the HTTP header, then each half of the frame.
        [Fact]
        public void HttpsModeReadsAnAnswerThatComesInPieces()
        {
            var (port, served) = TlsTerminal(tls =>
            {
                var buffer = new byte[4096];
                // A single Read takes the library's request, which is then forwarded byte for byte
                // to the StandInTerminal's plain TCP port.
                int n = tls.Read(buffer, 0, buffer.Length);
                using var plain = new TcpClient("127.0.0.1", pax.Port);
                plain.GetStream().Write(buffer, 0, n);
                int length = 0, etx;
                // Reads until an ETX is present that is not the last byte read, so at least one
                // byte after ETX is also in the buffer before the reply is replayed.
                while ((etx = Array.IndexOf(buffer, (byte)0x03, 0, length)) < 0 || etx == length - 1)
                    length += plain.GetStream().Read(buffer, length, buffer.Length - length);
                // Splits at STX and at the midpoint of the frame; for example, with STX at 100 and
                // 300 bytes in all, half is 200 and the three writes are 100 bytes each.
                int stx = Array.IndexOf(buffer, (byte)0x02), half = (stx + length) / 2;
                foreach (var (from, to) in new[] { (0, stx), (stx, half), (half, length) })
                {
                    tls.Write(buffer, from, to - from);
                    tls.Flush();
                    // The pause lets each piece arrive as its own TLS write, so the library must
                    // assemble the reply across several reads.
                    Thread.Sleep(200);
                }
            });

            DoCreditRsp response = CreditSale("990", Connect(new HttpsSetting("127.0.0.1", port, 10000)));
            // Waiting here rethrows any failure inside serve, such as a short reply that left the
            // loop reading forever.
            served.Wait();

            Assert.Equal("000000", response.ResponseCode);
            Assert.Equal("990", response.AmountInformation.ApproveAmount);
        }

        [Fact]
        public void HttpsCancelSendsTheCancelFrame()
        {
            string cancel = null;
            var (port, served) = TlsTerminal(tls =>
            {
                var buffer = new byte[4096];
                // The first read takes the sale's request and is ignored; the next read takes the
                // request the cancel produces.
                tls.Read(buffer, 0, buffer.Length);
                string query = Encoding.ASCII.GetString(buffer, 0, tls.Read(buffer, 0, buffer.Length));
                // Everything after the first '?' of the cancel request is decoded from base64 into
                // the frame text.
                cancel = Encoding.ASCII.GetString(Convert.FromBase64String(query.Substring(query.IndexOf('?') + 1)));
            });
            Terminal https = Connect(new HttpsSetting("127.0.0.1", port, 3000));
            var request = new DoCreditReq { TransactionType = TransType.Sale };
            request.AmountInformation.TransactionAmount = "100";

            // The sale runs on a background task because it blocks waiting for a reply that never
            // comes; after 500 the main thread calls Cancel, and the 3000 setting ends the blocked
            // sale.
            var sale = Task.Run(() => https.Transaction.DoCredit(request, out _));
            Thread.Sleep(500);
            https.Cancel();
            sale.Wait();
            served.Wait();

            // StartsWith leaves room for bytes that follow the ETX.
            Assert.StartsWith("\u0002A14\u001C1.62\u0003", cancel);
        }

        [Fact]
        public void DeclinedAmountIsNotApprovedNorBatched()
        {
            // The StandInTerminal declines any sale whose amount equals this string.
            pax.DeclineAmount = "1313";

            DoCreditRsp response = CreditSale("1313");
            terminal.Batch.BatchClose(new BatchCloseReq(), out BatchCloseRsp batch);

            Assert.Equal("000100", response.ResponseCode);
            Assert.Equal("", response.HostInformation.AuthCode);
            // A batch close after the decline counts nothing, so the declined sale never entered
            // the batch.
            Assert.Equal("0=0=0=0=0=0=0", batch.TotalCount);
        }

        [Fact]
        public void LostConnectionAfterAckIsAReceiveError()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using TcpClient client = listener.AcceptTcpClient();
                // Reads the request, answers with a single ACK byte (0x06), then closes the
                // connection when the using block ends, so the library gets an ACK and no reply.
                client.Client.Receive(new byte[4096]);
                client.GetStream().WriteByte(0x06);
            });
            Terminal lost = Connect(new TcpSetting("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 5000));

            var request = new DoCreditReq { TransactionType = TransType.Sale };
            request.AmountInformation.TransactionAmount = "100";
            ExecutionResult result = lost.Transaction.DoCredit(request, out _);
            listener.Stop();

            // Losing the connection after the ACK must come back as RecvDataError rather than a
            // timeout or Ok.
            Assert.Equal(ExecutionResult.Code.RecvDataError, result.GetErrorCode());
        }
    }
}
