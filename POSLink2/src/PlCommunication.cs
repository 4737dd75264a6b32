/*
 * Abstract transport contract that Communication drives: Connect, Send, Receive, ReceiveEot and
 * Close for framed messages, Json counterparts for DoJsonProcess, and Cancel, which SetCancelFlag
 * calls.
 */
namespace POSLink2
{
    internal abstract class PlCommunication
    {
        public abstract ConnectErrorCode Connect();
        public abstract ConnectErrorCode ConnectJson();
        public abstract SendErrorCode Send(byte[] msg);
        public abstract SendErrorCode SendJson(byte[] msg, int index);
        public abstract ReceiveErrorCode Receive(out byte[] buffer, int timeout);
        public abstract ReceiveErrorCode ReceiveJson(out byte[] buffer, int timeout);
        public abstract void ReceiveEot();
        public abstract void ReceiveJsonEot();
        public abstract void Close();
        public abstract void CloseJson();
        public abstract void Cancel();
    }
}
