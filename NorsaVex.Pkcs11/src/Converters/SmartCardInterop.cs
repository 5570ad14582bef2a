/*
 * Declares native entry points of the Windows smart card API in winscard.dll, each returning the
 * native status code as a uint. The context handle from SCardEstablishContext is passed into
 * SCardListReaders and SCardConnect, and the card handle from SCardConnect is passed into
 * SCardStatus and SCardDisconnect.
 */
using System;

namespace Converters
{
    internal class SmartCardInterop
    {
        /// <summary>
        /// The reader list comes back through the raw readers pointer, and the native side reports
        /// its length in readersLength.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("winscard.dll", EntryPoint = "SCardListReaders", SetLastError = true)]
        internal static extern uint SCardListReaders(IntPtr context, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]string groups, IntPtr readers, out uint readersLength);
        
        [System.Runtime.InteropServices.DllImport("winscard.dll", EntryPoint = "SCardEstablishContext", SetLastError = true)]
        internal static extern uint SCardEstablishContext(uint scope, IntPtr reserved1, IntPtr reserved2, out IntPtr context);
        
        [System.Runtime.InteropServices.DllImport("winscard.dll", EntryPoint = "SCardReleaseContext", SetLastError = true)]
        internal static extern uint SCardReleaseContext(IntPtr context);

        /// <summary>
        /// On success, card receives the handle for later calls, and activeProtocol receives the
        /// protocol agreed from preferredProtocols.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("winscard.dll", EntryPoint = "SCardConnect", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        internal static extern uint SCardConnect(IntPtr context, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]string readerName, uint shareMode, uint preferredProtocols, out IntPtr card, out uint activeProtocol);
        
        [System.Runtime.InteropServices.DllImport("winscard.dll", EntryPoint = "SCardDisconnect", SetLastError = true)]
        internal static extern uint SCardDisconnect(IntPtr card, uint disposition);

        /// <summary>
        /// The Out attribute copies the bytes the native side writes into atr back to the caller's
        /// array. The ref atrLength carries the value in and back out.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("winscard.dll", EntryPoint = "SCardStatus", SetLastError = true)]
        internal static extern uint SCardStatus(IntPtr card, IntPtr readerName, ref uint readerNameLength, out uint state, out uint protocol, [System.Runtime.InteropServices.Out]byte[] atr, ref uint atrLength);

    }

}
