/*
 * Declares an empty COM-visible class with a fixed GUID, which has only a parameterless
 * constructor and holds no state.
 */
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    /// <summary>
    /// 交易类
    /// </summary>
    [ComVisible(true)]
    [Guid("4030B8F9-9FC9-446D-9B32-15912E048393")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class TransInfo
    {
        public TransInfo()
        {
        }
    }
}
