/*
 * Shared helpers for the library. They write a timestamped log file in the temp folder under a
 * lock, map PKCS#11 result codes to localized messages, and check that a new PIN pair is
 * acceptable. TranslateException sends NCryptoki errors through the code table and passes the
 * messages of other exceptions through unchanged. CheckPins throws a PinException with the text of
 * the first rule the pair breaks.
 */
using System;
using System.IO;
using System.Linq;
using Cryptware.NCryptoki;
using NorsaVex.Pkcs11.Properties;

namespace NorsaVex.Pkcs11
{
    /// <summary>
    /// Log file, card error texts and PIN rules.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Serializes appends to the single log file, so lines from concurrent threads do not
        /// interleave.
        /// </summary>
        private static readonly object LogLock = new object();

        /// <summary>
        /// One readable log for the messages and the errors.
        /// </summary>
        public static string LogFile
        {
            get { return Path.Combine(Path.GetTempPath(), "NorsaVex.Pkcs11.log"); }
        }

        public static void AddToLog(string message)
        {
            lock (LogLock)
            {
                try
                {
                    // An IOException while writing, such as the file being held by another
                    // process, is swallowed, so a failed log write does not interrupt the caller.
                    File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
                }
                catch (IOException) { }
            }
        }

        public static void AddToErrorLog(Exception ex)
        {
            AddToLog("ERROR " + ex);
        }

        /// <summary>
        /// The CKR text of a PKCS#11 code, then a space and the code in decimal, which
        /// ErrorHandler reads back.
        /// </summary>
        public static string TranslateExceptionMessage(int rv, bool puk)
        {
            string text;
            switch (rv)
            {
                case 0x03: text = ResourcesCommon.CKR_SLOT_ID_INVALID; break;
                case 0x05: text = ResourcesCommon.CKR_GENERAL_ERROR; break;
                case 0x06: text = ResourcesCommon.CKR_FUNCTION_FAILED; break;
                case 0x30: text = ResourcesCommon.CKR_DEVICE_ERROR; break;
                case 0x31: text = ResourcesCommon.CKR_DEVICE_MEMORY; break;
                case 0x32: text = ResourcesCommon.CKR_DEVICE_REMOVED; break;
                case 0xA0: text = ResourcesCommon.CKR_PIN_INCORRECT; break;
                case 0xA1: text = ResourcesCommon.CKR_PIN_INVALID; break;
                case 0xA2: text = ResourcesCommon.CKR_PIN_LEN_RANGE; break;
                case 0xA3: text = ResourcesCommon.CKR_PIN_EXPIRED; break;
                case 0xA4: text = ResourcesCommon.CKR_PIN_LOCKED; break;
                case 0xB0: text = ResourcesCommon.CKR_SESSION_CLOSED; break;
                case 0xB1: text = ResourcesCommon.CKR_SESSION_COUNT; break;
                case 0xB6: text = ResourcesCommon.CKR_SESSION_EXISTS; break;
                case 0x100: text = ResourcesCommon.CKR_USER_ALREADY_LOGGED_IN; break;
                case 0x101: text = ResourcesCommon.CKR_USER_NOT_LOGGED_IN; break;
                case 0x102: text = ResourcesCommon.CKR_USER_PIN_NOT_INITIALIZED; break;
                case 0x104: text = ResourcesCommon.CKR_USER_ANOTHER_ALREADY_LOGGED_IN; break;
                default: text = ResourcesCommon.Error; break;
            }
            // The code is appended in decimal. For example, rv 0xA0 yields the CKR_PIN_INCORRECT
            // text plus " 160", and an unlisted code such as 0x07 yields the generic Error text
            // plus " 7".
            return text + " " + rv;
        }

        public static string TranslateException(Exception ex)
        {
            var cryptokiException = ex as CryptokiException;
            return cryptokiException != null ? TranslateExceptionMessage(cryptokiException.ErrorCode, false) : ex.Message;
        }

        /// <summary>
        /// Both entries must be equal, digits only, and neither one digit repeated nor a run such
        /// as 1234 or 4321.
        /// </summary>
        public static void CheckPins(string pin1, string pin2)
        {
            // Compared first, so a mismatch is reported before any character check; two null
            // entries pass here and then fail the next test.
            if (pin1 != pin2)
                throw new PinException(ResourcesCommon.NewPin_PinsDoNotMatch);
            if (pin1 == null || !pin1.All(c => c >= '0' && c <= '9'))
                throw new PinException(ResourcesCommon.NewPin_WrongCharacter);

            // Differences between neighbouring digits, each kept once. "1234" gives {1} and "1111"
            // gives {0}, and both are rejected below; "1212" gives {1, -1} and "1357" gives {2},
            // and both are accepted.
            var steps = pin1.Zip(pin1.Skip(1), (a, b) => b - a).Distinct().ToList();
            if (steps.Count == 1 && Math.Abs(steps[0]) <= 1)
                throw new PinException(ResourcesCommon.NewPin_UnsafePin);
        }
    }
}
