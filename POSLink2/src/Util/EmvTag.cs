/*
 * Declares a COM-visible class whose only member is an empty public constructor.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("1993DE46-1943-462E-B44D-A36B061E68C0")]
    public class EmvTag
    {
        public EmvTag()
        {

        }
    }
}
