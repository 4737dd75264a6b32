/*
 * Imports the kernel32 calls that suspend and restore WOW64 file-system redirection for the
 * calling thread. The value the disable call writes into ptr is what the revert call takes.
 */
using System;
using System.Runtime.InteropServices;

namespace AppClientWinform.Common
{
    public static class Wow64Interop
    {
        [DllImport("kernel32.dll", EntryPoint = "Wow64DisableWow64FsRedirection", SetLastError = true)]
        public static extern bool DisableWow64FSRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);
    }
}
