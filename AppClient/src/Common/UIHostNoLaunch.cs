/*
 * A COM class import: creating an instance asks COM for the class with this CLSID.
 */
using System.Runtime.InteropServices;

namespace AppClientWinform.Common
{
    [ComImport]
    [Guid("4ce576fa-83dc-4F88-951c-9d0782b4e376")]
    public class UIHostNoLaunch
    {
    }
}
