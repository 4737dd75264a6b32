/*
 * Abstract COM-visible base storing address, port, timeout and package-name fields that subclasses
 * expose through their own properties.
 */
namespace POSLink2.CommSetting
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("EBD38968-8C3F-4D59-930D-2E298FF60C2D")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public abstract class CommSetting
    {
        internal string _ip;

        internal int _port;

        internal int _timeout;

        internal string _packageName;
    }
}
