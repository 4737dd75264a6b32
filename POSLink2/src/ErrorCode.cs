namespace POSLink2
{
    /// <summary>
    /// Error code during network receiving
    /// </summary>
    internal enum ReceiveErrorCode
    {
        /// <summary>
        ///  No error occurred
        /// </summary>
        Ok = 0,
        /// <summary>
        ///  Connect to network error
        /// </summary>
        ConnectError,
        /// <summary>
        ///  Send Ack Error
        /// </summary>
        SendAckError,
        /// <summary>
        ///  Receive data timeout
        /// </summary>
        ReceiveDataTimeout,
        /// <summary>
        /// Receive Data Error
        /// </summary>
        ReceiveDataError,
        /// <summary>
        /// Lrc error
        /// </summary>
        LrcError,
        /// <summary>
        /// Exceptional Http status code
        /// </summary>
        ExceptionalHttpStatusCode
    }

    /// <summary>
    /// Error code during connecting
    /// </summary>
    internal enum ConnectErrorCode
    {
        /// <summary>
        /// No error occurred
        /// </summary>
        Ok = 0
        /// <summary>
        ///  Connect error
        /// </summary>
        ,Error
    }

    /// <summary>
    ///  Error code during network sending
    /// </summary>
    internal enum SendErrorCode
    {
        /// <summary>
        /// No error occurred
        /// </summary>
        Ok = 0,
        /// <summary>
        /// Connect error
        /// </summary>
        ConnectError,
        /// <summary>
        /// Send Data Error
        /// </summary>
        SendDataError,
        /// <summary>
        /// Receive Ack Timeout
        /// </summary>
        ReceiveAckTimeout,
        /// <summary>
        /// Receive Ack Error
        /// </summary>
        ReceiveAckError
    }
}
