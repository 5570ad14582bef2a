/*
 * Holds the known smart cards, each described by its ATR string, a name, a blacklist flag and a
 * key size. The cards are kept in two static tables, Hid and Gemalto. AtrEqual matches a card
 * against a reader's ATR, ignoring spacing and letter case. ShowBlaclilstMessage keeps a
 * process-wide record of ATRs already reported, so each one is reported once.
 */
using System;
using System.Linq;

namespace NorsaVex.Pkcs11
{
    public class CardInfo
    {
        public string Atr { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Set only on the older entries in the Hid table; nothing in this class reads it.
        /// </summary>
        public bool BlackListed { get; set; }
        /// <summary>
        /// Key length in bits, such as 2048 or 1024.
        /// </summary>
        public int KeySize { get; set; }

        /// <summary>
        /// Public static arrays, so their entries stay mutable and are shared by every caller.
        /// </summary>
        public static CardInfo[] Hid =
        {
            new CardInfo {Name = "Incard 1.0", Atr = "3B DD 18 00 81 31 FE 45 00 31 C0 63 01 31 80 73 C8 21 10 FD", KeySize = 2048},
            new CardInfo {Name = "Incard 2.0 Java", Atr = "3B DD 18 00 81 31 FE 45 00 31 C0 63 01 33 80 73 C8 21 10 FD", KeySize = 2048},
            new CardInfo {Name = "Incard 3.0", Atr = "3B DD 18 00 81 31 FE 45 00 31 C0 63 01 35 80 73 C8 21 10 FD", KeySize = 1024},
            new CardInfo {Name = "Incard 3.0 old", Atr = "3B DD 18 00 81 31 FE 45 00 31 C0 63 01 35 80 73 C8 21 10 FF", BlackListed = true, KeySize = 1024},
            new CardInfo {Name = "Incard 4.0", Atr = "3B DD 18 00 81 31 FE 45 00 31 C0 63 01 38 80 73 C8 21 10 FD", KeySize = 2048},
            new CardInfo {Name = "Incard 5.0", Atr = "3B DD 18 00 81 31 FE 45 00 31 C0 63 01 57 80 73 C8 21 10 13", KeySize = 1024},
            new CardInfo {Name = "Incard 5.0 old", Atr = "3B DD 18 00 81 31 FE 45 80 31 46 56 5F 4E 45 4C 4F 55 50 55 41", BlackListed = true, KeySize = 2048},
        };

        public static CardInfo[] Gemalto =
        {
            new CardInfo{Name = "Oberthur/Gemalto", Atr = "3B F4 18 00 FF 81 31 FE 45 4F 62 65 72 74 68 75 72 20 54 65 63 68 6E 6F 6C 6F 67 69 65 73 BE", KeySize = 2048},
            new CardInfo{Name = "Oberthur/Gemalto DU5", Atr = "3B F4 18 00 FF 81 31 FE 45 4F 62 65 72 74 68 75 72 54 65 63 68 6E 6F 6C 6F 67 69 65 73 F7", KeySize = 2048},
            new CardInfo{Name = "Oberthur/Gemalto DU6", Atr = "3B F4 18 00 FF 81 31 FE 45 4F 62 65 72 74 68 75 72 2D 54 65 63 68 6E 6F 6C 6F 67 69 65 73 9B", KeySize = 2048},
            new CardInfo{Name = "Oberthur/Gemalto DU7", Atr = "3B F4 18 00 FF 81 31 FE 45 4F 62 65 72 74 68 75 72 2D 54 65 63 68 6E 6F 6C 6F 67 69 65 73 9B", KeySize = 2048},
            new CardInfo{Name = "Oberthur/Gemalto DU8", Atr = "3B F4 18 00 FF 81 31 FE 45 4F 62 65 72 74 68 75 72 2D 54 65 63 68 6E 6F 6C 6F 67 69 65 73 9B", KeySize = 2048},
        };

        /// <summary>
        /// Grows by one entry per distinct ATR and is never cleared for the life of the process.
        /// </summary>
        private static readonly System.Collections.Generic.List<string> _BlacklistedMessages = new System.Collections.Generic.List<string>();

        public bool AtrEqual(string atr)
        {
            // Two nulls, or two identical strings, match here before the emptiness check can
            // reject them.
            if (Atr == atr) return true;
            if (string.IsNullOrEmpty(atr) || string.IsNullOrEmpty(Atr)) return false;

            // Spaces are stripped and the ends trimmed before a case-insensitive compare, so "3b
            // dd 18" matches "3BDD18".
            return string.Equals(
                Atr.Trim().Replace(" ", ""),
                atr?.Trim().Replace(" ", ""),
                StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Returns true only on the first call for a given ATR and false on every later call, null
        /// included.
        /// </summary>
        public static bool ShowBlaclilstMessage(string atr)
        {
            if (_BlacklistedMessages.Any(x => x == atr)) return false;

            _BlacklistedMessages.Add(atr);
            return true;
        }

        /// <summary>
        /// Calls are compiled in only when DEBUG is defined; in other builds the call and its
        /// argument are dropped.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void Log(string appendLine)
        {
        }
    }
}
