/*
 * Abstract COM-visible base for requests, holding only an internal encoding name constant.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2
{
    [ComVisible(true)]
    [Guid("E463B38F-7CBE-46E5-94A4-EC026D826A3A")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public abstract class Request
    {
        internal const string ENCODING_UTF8 = "utf-8";
    }
}
