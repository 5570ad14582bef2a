// Stand-in for the vendor's Cryptware.NCryptoki wrapper: only the members this project calls,
// doing the work through Pkcs11Interop on a real PKCS#11 module (SoftHSM2 on these machines).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace Cryptware.NCryptoki
{
    /// <summary>
    /// A loaded PKCS#11 library. A bare file name is looked for in the program's folder first, as
    /// LoadLibrary does.
    /// </summary>
    public class Cryptoki
    {
        static readonly Pkcs11InteropFactories Factories = new Pkcs11InteropFactories();
        readonly string _path;
        internal IPkcs11Library Library;

        /// <summary>Stored as given; the stand-in checks no licence.</summary>
        public static string Licensee { get; set; }
        public static string ProductKey { get; set; }

        public Cryptoki(string fileName)
        {
            var local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            _path = File.Exists(local) ? local : fileName;
        }

        /// <summary>Loads the module and calls C_Initialize; a PKCS#11 failure comes back as its code.</summary>
        public int Initialize(bool checkFunctions)
        {
            if (Library != null) return (int)CKR.CKR_CRYPTOKI_ALREADY_INITIALIZED;
            try
            {
                Library = Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, _path, AppType.MultiThreaded);
            }
            catch (Pkcs11Exception ex)
            {
                return (int)ex.RV;
            }
            return 0;
        }

#pragma warning disable CS0465
        public void Finalize()
#pragma warning restore CS0465
        {
            if (Library != null) Library.Dispose();
            Library = null;
        }

        public List<Slot> ActiveSlots
        {
            get { return Interop.Run(() => Library.GetSlotList(SlotsType.WithTokenPresent).Select(s => new Slot(s)).ToList()); }
        }

        /// <summary>flags 1 (CKF_DONT_BLOCK) polls; no event surfaces as CryptokiException 8 (CKR_NO_EVENT).</summary>
        public Slot WaitForSlotEvent(int flags)
        {
            return Interop.Run(() =>
            {
                bool occurred;
                ulong slotId;
                Library.WaitForSlotEvent(flags == 1 ? WaitType.NonBlocking : WaitType.Blocking, out occurred, out slotId);
                if (!occurred) throw new CryptokiException((int)CKR.CKR_NO_EVENT);
                return Library.GetSlotList(SlotsType.WithOrWithoutTokenPresent).Where(s => s.SlotId == slotId).Select(s => new Slot(s)).FirstOrDefault();
            });
        }
    }

    public class Slot
    {
        internal readonly ISlot Inner;

        internal Slot(ISlot inner)
        {
            Inner = inner;
        }

        public ulong SlotID { get { return Inner.SlotId; } }

        public SlotInfo Info { get { return new SlotInfo(Interop.Run(() => Inner.GetSlotInfo())); } }

        public bool IsTokenPresent { get { return Interop.Run(() => Inner.GetSlotInfo().SlotFlags.TokenPresent); } }

        /// <summary>null when the slot holds no token.</summary>
        public Token Token { get { return IsTokenPresent ? new Token(this) : null; } }
    }

    public class SlotInfo
    {
        internal SlotInfo(ISlotInfo info)
        {
            Description = info.SlotDescription;
        }

        public string Description { get; private set; }
    }

    public class Token
    {
        internal readonly Slot Slot;

        internal Token(Slot slot)
        {
            Slot = slot;
        }

        /// <summary>Read from the token on every access.</summary>
        public TokenInfo Info { get { return new TokenInfo(Interop.Run(() => Slot.Inner.GetTokenInfo())); } }

        public Session OpenSession()
        {
            return new Session(this, Interop.Run(() => Slot.Inner.OpenSession(SessionType.ReadWrite)));
        }
    }

    public class TokenInfo
    {
        internal TokenInfo(ITokenInfo info)
        {
            Label = info.Label;
            ManufacturerID = info.ManufacturerId;
            Model = info.Model;
            SerialNumber = info.SerialNumber;
            Flags = info.TokenFlags.Flags;
        }

        public string Label { get; private set; }
        public string ManufacturerID { get; private set; }
        public string Model { get; private set; }
        public string SerialNumber { get; private set; }
        public ulong Flags { get; private set; }
    }

    public class Mechanism
    {
        internal readonly CKM Type;

        Mechanism(CKM type)
        {
            Type = type;
        }

        public static readonly Mechanism SHA1_RSA_PKCS = new Mechanism(CKM.CKM_SHA1_RSA_PKCS);
        public static readonly Mechanism RSA_PKCS_KEY_PAIR_GEN = new Mechanism(CKM.CKM_RSA_PKCS_KEY_PAIR_GEN);
    }

    /// <summary>
    /// A PKCS#11 result other than CKR_OK; ErrorCode is the CKR value, which also ends the message,
    /// as the program's ErrorHandler reads it from there.
    /// </summary>
    public class CryptokiException : Exception
    {
        public CryptokiException(int errorCode, Exception inner = null)
            : base((CKR)errorCode + " " + errorCode, inner)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }

    static class Interop
    {
        internal static T Run<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (Pkcs11Exception ex)
            {
                throw new CryptokiException((int)ex.RV, ex);
            }
        }

        internal static void Run(Action call)
        {
            Run(() => { call(); return 0; });
        }

        /// <summary>For the calls whose result callers read as a code.</summary>
        internal static int Code(Action call)
        {
            try
            {
                call();
                return 0;
            }
            catch (Pkcs11Exception ex)
            {
                return (int)ex.RV;
            }
        }
    }
}
