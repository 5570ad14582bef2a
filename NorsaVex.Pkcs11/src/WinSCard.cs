/*
 * Wraps the Windows smart-card service in two calls. Each opens a user-scope context, queries it
 * and releases it in a finally block, so no handle outlives the call. ListReaders asks for the
 * needed size first, then fills an unmanaged buffer and splits the names; GetAtr connects to one
 * reader in shared mode and reads the card status. A failing SCard call gives an empty array or
 * null instead of an exception.
 */
using System;
using System.Runtime.InteropServices;
using Converters;

namespace NorsaVex.Pkcs11
{
    /// <summary>
    /// Reader names and ATRs through the Windows smart-card service (winscard.dll).
    /// </summary>
    public static class WinSCard
    {
        private const uint ScopeUser = 0;
        private const uint ShareShared = 2;
        private const uint ProtocolT0OrT1 = 3;
        private const uint LeaveCard = 0;

        public static string[] ListReaders()
        {
            IntPtr context;
            if (SmartCardInterop.SCardEstablishContext(ScopeUser, IntPtr.Zero, IntPtr.Zero, out context) != 0)
                return new string[0];
            try
            {
                uint length;
                // This first call passes no buffer and only reports the length needed for the
                // whole list.
                if (SmartCardInterop.SCardListReaders(context, null, IntPtr.Zero, out length) != 0)
                    return new string[0];
                // The import binds the ANSI export, so the names come back one byte a character.
                IntPtr readers = Marshal.AllocHGlobal((int)length);
                try
                {
                    if (SmartCardInterop.SCardListReaders(context, null, readers, out length) != 0)
                        return new string[0];
                    // The list holds names separated by nul characters and ends in an extra nul.
                    // Dropping empty entries removes the trailing ones, so "A\0B\0\0" becomes
                    // ["A", "B"].
                    return Marshal.PtrToStringAnsi(readers, (int)length).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                }
                finally
                {
                    Marshal.FreeHGlobal(readers);
                }
            }
            finally
            {
                SmartCardInterop.SCardReleaseContext(context);
            }
        }

        /// <summary>
        /// The ATR of the card in the reader as hex, e.g. "3BDD18...", or null when none can be read.
        /// </summary>
        public static string GetAtr(string readerName)
        {
            IntPtr context;
            if (SmartCardInterop.SCardEstablishContext(ScopeUser, IntPtr.Zero, IntPtr.Zero, out context) != 0)
                return null;
            try
            {
                IntPtr card;
                uint protocol;
                if (SmartCardInterop.SCardConnect(context, readerName, ShareShared, ProtocolT0OrT1, out card, out protocol) != 0)
                    return null;
                try
                {
                    var atr = new byte[36];
                    uint atrLength = (uint)atr.Length;
                    uint nameLength = 0, state;
                    // The reader name is not requested (no buffer, zero length). atrLength goes in
                    // as the buffer size and comes back as the number of bytes written.
                    if (SmartCardInterop.SCardStatus(card, IntPtr.Zero, ref nameLength, out state, out protocol, atr, ref atrLength) != 0)
                        return null;
                    // Produces hex pairs without separators: bytes 3B DD 18 become "3B-DD-18" and
                    // then "3BDD18".
                    return BitConverter.ToString(atr, 0, (int)atrLength).Replace("-", "");
                }
                finally
                {
                    SmartCardInterop.SCardDisconnect(card, LeaveCard);
                }
            }
            finally
            {
                SmartCardInterop.SCardReleaseContext(context);
            }
        }
    }
}
