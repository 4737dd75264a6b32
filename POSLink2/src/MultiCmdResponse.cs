/*
 * Turns the reply to a batched multi-command request into one response code, one message and an
 * array of typed per-command response objects. UnPack takes the raw reply frames in arrival order,
 * strips the framing from each, splits them on the FS character (28) and gathers the record
 * strings. The first frame also carries the overall code and message. Each record is
 * Base64-decoded, and the three-character command code at offsets 3 to 5 picks the response class,
 * which then unpacks its own bytes. Terminal.EndMultiCmdMode builds the matching request and calls
 * UnPack only when the exchange succeeded.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace POSLink2
{
    /// <summary>
    /// UnPack multi-command response
    /// </summary>
    public class MultiCmdResponse
    {
        /// <summary>
        /// Set by UnPack from field index 2 of the first reply frame and null until then.
        /// </summary>
        private string _responseCode;
        public string ResponseCode
        {
            get
            {
                return _responseCode;
            }
            set
            {
                _responseCode = value;
            }
        }

        /// <summary>
        /// Set by UnPack from field index 3 of the first reply frame and null until then.
        /// </summary>
        private string _responseMessage;
        public string ResponseMessage
        {
            get
            {
                return _responseMessage;
            }
            set
            {
                _responseMessage = value;
            }
        }

        /// <summary>
        /// Sized to the number of non-empty record strings found by UnPack. Slots after the last
        /// recognised command stay null. The field itself stays null when no record was found.
        /// </summary>
        private object[] _object;
        /// <summary>
        /// Entries are typed as object, so a caller must test or cast each one to its concrete
        /// response class.
        /// </summary>
        public object[] Object
        {
            get
            {
                return _object;
            }
        }

        /// <summary>
        /// Leaves every field null; the object only carries data after UnPack has run.
        /// </summary>
        public MultiCmdResponse()
        {
        }

        // unpack 
        internal bool UnPack(List<byte[]> bufferList)
        {
            // Works in two passes: first the fields of every frame are collected into one flat
            // list of record strings, then the records are decoded and dispatched by command code.
            // It returns false only when a frame is shorter than five characters. Malformed data
            // elsewhere surfaces as exceptions from indexing, Substring or Base64 decoding rather
            // than as false.
            List<string> responseStrList = new List<string>();

            for (int i = 0; i < bufferList.Count; i++)
            {
                // ISO-8859-1 maps each byte to the char of the same value, so the character
                // offsets used below equal byte offsets in the frame.
                string responseStr = Encoding.GetEncoding("iso-8859-1").GetString(bufferList[i]);

                // A frame needs at least the three leading and two trailing characters that the
                // next step drops. Anything shorter ends the unpack with false, and fields already
                // set from earlier frames stay in place.
                if (responseStr.Length < 5)
                    return false;

                // Keeps everything after the first three characters and before the last two; for a
                // 20-character frame this is Substring(3, 15), which gives characters 3 to 17.
                responseStr = responseStr.Substring(3, responseStr.Length - 5);   // remove lrc & etx

                // Only the first frame carries the header fields; every later frame is treated
                // purely as a continuation of the record list.
                if (i == 0)
                {
                    // Fields 0 and 1 of the first frame are not read, and records start at index
                    // 4. A first frame with fewer than four fields throws IndexOutOfRangeException
                    // here.
                    string[] responseField = responseStr.Split((char)28);

                    _responseCode = responseField[2];
                    _responseMessage = responseField[3];
                    for (int j = 4; j < responseField.Length; j++)
                        responseStrList.Add(responseField[j]);
                }
                else
                {
                    // Every field of a later frame, including field 0, is treated as a record
                    // string.
                    string[] responseField = responseStr.Split((char)28);

                    for (int j = 0; j < responseField.Length; j++)
                        responseStrList.Add(responseField[j]);
                }
            }

            // Counts the leading non-empty record strings, so the first empty string ends the
            // list, including an empty field left by a trailing FS. For ["r1", "r2", "", "r4"] the
            // count is 2, and "r4" is never decoded.
            int responseCnt = 0;

            // Scans from the start, so responseCnt ends as the index of the last string before the
            // first empty one, plus one.
            for (int i = 0; i < responseStrList.Count; i++)
            {
                if (String.IsNullOrEmpty(responseStrList[i]))
                    break;
                else
                    responseCnt = i + 1;
            }

            // The array is sized by record count, not by the number of recognised commands. When
            // no record is present, _object keeps its previous value, which is null on a fresh
            // instance.
            if (responseCnt > 0)
#pragma warning disable CA1825
                _object = new object[responseCnt];
#pragma warning restore CA1825

            // Next free slot in _object. It advances only when a command code matches a case, so
            // recognised records are packed to the front in their original order.
            int recordCnt = 0;

            for (int i = 0; i < responseCnt; i++)
            {
                if (String.IsNullOrEmpty(responseStrList[i]))
                    break;

                // Each record is the Base64 text of one command's reply package; invalid Base64
                // throws FormatException out of UnPack.
                byte[] recordData = Convert.FromBase64String(responseStrList[i]);

                // The command code sits at characters 3 to 5 of the decoded record, for example
                // "T01" or "A03". A decoded record shorter than six characters makes Substring
                // throw.
                string cmd = Encoding.GetEncoding("iso-8859-1").GetString(recordData).Substring(3, 3);

                // The per-command UnPack receives the record with one zero byte appended. This
                // mirrors Terminal.EndMultiCmdMode, which drops the final byte of each queued
                // package before Base64-encoding it.
                byte header = 0;
                byte[] responseBufferForUnpack = new byte[recordData.Length + 1];

                Array.Copy(recordData, 0, responseBufferForUnpack, 0, recordData.Length);
                responseBufferForUnpack[responseBufferForUnpack.Length - 1] = header;

                // Codes are grouped by first letter: A-codes map to Manage, Form, Device and
                // FullIntegration classes, T-codes to Transaction, B-codes to Batch and R-codes to
                // Report. A code that matches no case is skipped without using a slot. The bool
                // returned by each class's UnPack is not checked, so a record that fails to parse
                // still fills its slot.
                switch (cmd)
                {
                    // Every case follows one shape: create the class for the code, let it parse
                    // the padded buffer, then store it in the next slot. A new command code needs
                    // its own case of this shape, or its records are dropped.
                    case "A01":
                        Manage.InitRsp initRsp = new Manage.InitRsp();
                        initRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = initRsp;
                        break;

                    case "A03":
                        Manage.GetVariableRsp getVariableRsp = new Manage.GetVariableRsp();
                        getVariableRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = getVariableRsp;
                        break;

                    case "A05":
                        Manage.SetVariableRsp setVariableRsp = new Manage.SetVariableRsp();
                        setVariableRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = setVariableRsp;
                        break;

                    case "A07":
                        Form.ShowDialogRsp showDialogRsp = new Form.ShowDialogRsp();
                        showDialogRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = showDialogRsp;
                        break;

                    case "A09":
                        Manage.GetSignatureRsp getSignatureRsp = new Manage.GetSignatureRsp();
                        getSignatureRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = getSignatureRsp;
                        break;

                    case "A11":
                        Form.ShowMessageRsp showMessageRsp = new Form.ShowMessageRsp();
                        showMessageRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = showMessageRsp;
                        break;

                    case "A13":
                        // This class lives in Form.Responses, while the other Form replies in this
                        // switch come straight from the Form namespace.
                        Form.Responses.ClearMessageRsp clearMessageRsp = new Form.Responses.ClearMessageRsp();
                        clearMessageRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = clearMessageRsp;
                        break;

                    case "A17":
                        Manage.ResetRsp resetRsp = new Manage.ResetRsp();
                        resetRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = resetRsp;
                        break;

                    case "A21":
                        Manage.DoSignatureRsp doSignatureRsp = new Manage.DoSignatureRsp();
                        doSignatureRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = doSignatureRsp;
                        break;

                    case "A23":
                        Manage.DeleteImageRsp deleteImageRsp = new Manage.DeleteImageRsp();
                        deleteImageRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = deleteImageRsp;
                        break;

                    case "A25":
                        Form.ShowMessageCenterRsp showMessageCenterRsp = new Form.ShowMessageCenterRsp();
                        showMessageCenterRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = showMessageCenterRsp;
                        break;

                    case "A27":
                        Manage.RebootRsp rebootRsp = new Manage.RebootRsp();
                        rebootRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = rebootRsp;
                        break;

                    case "A29":
                        // The A-range does not map to one namespace: A29 goes to FullIntegration
                        // between Manage neighbours, so the class has to be read from each case,
                        // not inferred from the code.
                        FullIntegration.GetPinBlockRsp getPinBlockRsp = new FullIntegration.GetPinBlockRsp();
                        getPinBlockRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = getPinBlockRsp;
                        break;

                    case "A31":
                        Manage.InputAccountRsp inputAccountRsp = new Manage.InputAccountRsp();
                        inputAccountRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = inputAccountRsp;
                        break;

                    case "A33":
                        Manage.ResetMsrRsp resetMsrRsp = new Manage.ResetMsrRsp();
                        resetMsrRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = resetMsrRsp;
                        break;

                    case "A37":
                        Form.InputTextRsp inputTextRsp = new Form.InputTextRsp();
                        inputTextRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = inputTextRsp;
                        break;

                    case "A39":
                        Manage.CheckFileRsp checkFileRsp = new Manage.CheckFileRsp();
                        checkFileRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = checkFileRsp;
                        break;

                    case "A41":
                        FullIntegration.AuthorizeCardRsp authorizeCardRsp = new FullIntegration.AuthorizeCardRsp();
                        authorizeCardRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = authorizeCardRsp;
                        break;

                    case "A43":
                        FullIntegration.CompleteOnlineEmvRsp completeOnlineEmvRsp = new FullIntegration.CompleteOnlineEmvRsp();
                        completeOnlineEmvRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = completeOnlineEmvRsp;
                        break;

                    case "A45":
                        Form.RemoveCardRsp removeCardRsp = new Form.RemoveCardRsp();
                        removeCardRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = removeCardRsp;
                        break;

                    case "A47":
                        FullIntegration.GetEmvTlvDataRsp getEmvTlvRsp = new FullIntegration.GetEmvTlvDataRsp();
                        getEmvTlvRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = getEmvTlvRsp;
                        break;

                    case "A49":
                        FullIntegration.SetEmvTlvDataRsp setEmvTlvRsp = new FullIntegration.SetEmvTlvDataRsp();
                        setEmvTlvRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = setEmvTlvRsp;
                        break;

                    case "A51":
                        FullIntegration.InputAccountWithEmvRsp inputAccountWithEmvRsp = new FullIntegration.InputAccountWithEmvRsp();
                        inputAccountWithEmvRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = inputAccountWithEmvRsp;
                        break;
                    //SAF
                    case "A55":
                        Manage.SetSafParametersRsp setSafParametersRsp = new Manage.SetSafParametersRsp();
                        setSafParametersRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = setSafParametersRsp;
                        break;

                    case "A57":
                        Form.ShowTextBoxRsp showTextBoxRsp = new Form.ShowTextBoxRsp();
                        showTextBoxRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = showTextBoxRsp;
                        break;

                    case "A59":
                        Manage.ReprintRsp reprintRsp = new Manage.ReprintRsp();
                        reprintRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = reprintRsp;
                        break;

                    case "A61":
                        Device.PrinterRsp printerRsp = new Device.PrinterRsp();
                        printerRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = printerRsp;
                        break;

                    case "A63":
                        Form.ShowItemRsp showItemRsp = new Form.ShowItemRsp();
                        showItemRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = showItemRsp;
                        break;

                    case "A65":
                        Device.CardInsertDetectionRsp cardInsertDetectionRsp = new Device.CardInsertDetectionRsp();
                        cardInsertDetectionRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = cardInsertDetectionRsp;
                        break;

                    case "A67":
                        Manage.TokenAdministrativeRsp tokenAdministrativeRsp = new Manage.TokenAdministrativeRsp();
                        tokenAdministrativeRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = tokenAdministrativeRsp;
                        break;

                    case "A69":
                        Form.ShowDialogFormRsp showDialogFormRsp = new Form.ShowDialogFormRsp();
                        showDialogFormRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = showDialogFormRsp;
                        break;

                    case "A71":
                        Device.CameraScanRsp cameraScanRsp = new Device.CameraScanRsp();
                        cameraScanRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = cameraScanRsp;
                        break;

                    case "A73":
                        Manage.VasSetMerchantParametersRsp vasSetMerchantParametersRsp = new Manage.VasSetMerchantParametersRsp();
                        vasSetMerchantParametersRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = vasSetMerchantParametersRsp;
                        break;

                    case "A75":
                        Manage.VasPushDataRsp vasPushDataRsp = new Manage.VasPushDataRsp();
                        vasPushDataRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = vasPushDataRsp;
                        break;

                    case "A77":
                        Device.MifareCardRsp mifareCardRsp = new Device.MifareCardRsp();
                        mifareCardRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = mifareCardRsp;
                        break;
                    case "A79":
                        Manage.GetSafParametersRsp getSafParametersRsp = new Manage.GetSafParametersRsp();
                        getSafParametersRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = getSafParametersRsp;
                        break;
                    // Transaction replies, one class per code from T01 to T13.
                    case "T01":
                        Transaction.DoCreditRsp doCreditRsp = new Transaction.DoCreditRsp();
                        doCreditRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = doCreditRsp;
                        break;

                    case "T03":
                        Transaction.DoDebitRsp doDebitRsp = new Transaction.DoDebitRsp();
                        doDebitRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = doDebitRsp;
                        break;

                    case "T05":
                        Transaction.DoEbtRsp doEbtRsp = new Transaction.DoEbtRsp();
                        doEbtRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = doEbtRsp;
                        break;

                    case "T07":
                        Transaction.DoGiftRsp doGiftRsp = new Transaction.DoGiftRsp();
                        doGiftRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = doGiftRsp;
                        break;

                    case "T09":
                        Transaction.DoLoyaltyRsp doLoyaltyRsp = new Transaction.DoLoyaltyRsp();
                        doLoyaltyRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = doLoyaltyRsp;
                        break;

                    case "T11":
                        Transaction.DoCashRsp doCashRsp = new Transaction.DoCashRsp();
                        doCashRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = doCashRsp;
                        break;

                    case "T13":
                        Transaction.DoCheckRsp doCheckRsp = new Transaction.DoCheckRsp();
                        doCheckRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = doCheckRsp;
                        break;

                    // Batch replies, one class per code from B01 to B13.
                    case "B01":
                        Batch.BatchCloseRsp batchCloseRsp = new Batch.BatchCloseRsp();
                        batchCloseRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = batchCloseRsp;
                        break;

                    case "B03":
                        Batch.ForceBatchCloseRsp forceBatchCloseRsp = new Batch.ForceBatchCloseRsp();
                        forceBatchCloseRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = forceBatchCloseRsp;
                        break;

                    case "B05":
                        Batch.BatchClearRsp batchClearRsp = new Batch.BatchClearRsp();
                        batchClearRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = batchClearRsp;
                        break;

                    case "B07":
                        Batch.PurgeBatchRsp purgeBatchRsp = new Batch.PurgeBatchRsp();
                        purgeBatchRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = purgeBatchRsp;
                        break;

                    case "B09":
                        Batch.SafUploadRsp safUploadRsp = new Batch.SafUploadRsp();
                        safUploadRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = safUploadRsp;
                        break;

                    case "B11":
                        Batch.DeleteSafFileRsp deleteSafFileRsp = new Batch.DeleteSafFileRsp();
                        deleteSafFileRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = deleteSafFileRsp;
                        break;

                    case "B13":
                        Batch.DeleteTransactionRsp deleteTransactionRsp = new Batch.DeleteTransactionRsp();
                        deleteTransactionRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = deleteTransactionRsp;
                        break;

                    // Report replies, codes R01 to R11. This is the last case, and there is no
                    // default branch.
                    case "R01":
                        Report.LocalTotalReportRsp localTotalReportRsp = new Report.LocalTotalReportRsp();
                        localTotalReportRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = localTotalReportRsp;
                        break;

                    case "R03":
                        Report.LocalDetailReportRsp localDetailReportRsp = new Report.LocalDetailReportRsp();
                        localDetailReportRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = localDetailReportRsp;
                        break;

                    case "R05":
                        Report.LocalFailedReportRsp localFailedReportRsp = new Report.LocalFailedReportRsp();
                        localFailedReportRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = localFailedReportRsp;
                        break;

                    case "R07":
                        Report.HostReportRsp hostReportRsp = new Report.HostReportRsp();
                        hostReportRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = hostReportRsp;
                        break;

                    case "R09":
                        Report.HistoryReportRsp historyReportRsp = new Report.HistoryReportRsp();
                        historyReportRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = historyReportRsp;
                        break;

                    case "R11":
                        Report.SafSummaryReportRsp safSummaryReportRsp = new Report.SafSummaryReportRsp();
                        safSummaryReportRsp.UnPack(responseBufferForUnpack);
                        _object[recordCnt++] = safSummaryReportRsp;
                        break;
                }

            }

            // Reached once all counted records are processed, whether or not any command code was
            // recognised.
            return true;
        }
    }
}
