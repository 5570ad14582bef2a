/*
 * Exposes localized strings from the embedded resource set
 * NorsaVex.Pkcs11.Properties.ResourcesCommon as static read-only properties, each looking up the
 * key that equals its own name. All lookups share one ResourceManager, created on first use, and
 * pass the static culture override, so setting Culture changes the language of every later lookup
 * across the process. The keys cover PKCS#11 return codes, button captions, Firefox messages and
 * new-PIN checks.
 */
namespace NorsaVex.Pkcs11.Properties
{
    /// <summary>
    /// Keeps the debugger from stepping into these members.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    public class ResourcesCommon
    {
        /// <summary>
        /// Null until the ResourceManager property first runs; afterwards that same instance serves
        /// every lookup.
        /// </summary>
        static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// While this stays null, GetString falls back to the current thread's UI culture.
        /// </summary>
        static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        /// Internal, so instances can only be made inside this assembly; since every member is
        /// static, callers never need one.
        /// </summary>
        internal ResourcesCommon()
        {
        }

        /// <summary>
        /// The base name must match the embedded resource's manifest name, or lookups throw
        /// MissingManifestResourceException once GetString first runs.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager => resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("NorsaVex.Pkcs11.Properties.ResourcesCommon", typeof(ResourcesCommon).Assembly));

        /// <summary>
        /// A value set here applies to all properties below, since the field is shared by every
        /// lookup.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Each property reads from the resource set on every call; GetString yields null when the
        /// key is absent from the chosen culture and all its fallbacks.
        /// </summary>
        public static string Cancel => ResourceManager.GetString("Cancel", resourceCulture);

        /// <summary>
        /// The CKR_ keys carry the names of PKCS#11 return values, giving user text for each listed
        /// token error.
        /// </summary>
        public static string CKR_DEVICE_ERROR => ResourceManager.GetString("CKR_DEVICE_ERROR", resourceCulture);

        public static string CKR_DEVICE_MEMORY => ResourceManager.GetString("CKR_DEVICE_MEMORY", resourceCulture);

        public static string CKR_DEVICE_REMOVED => ResourceManager.GetString("CKR_DEVICE_REMOVED", resourceCulture);

        public static string CKR_FUNCTION_FAILED => ResourceManager.GetString("CKR_FUNCTION_FAILED", resourceCulture);

        public static string CKR_GENERAL_ERROR => ResourceManager.GetString("CKR_GENERAL_ERROR", resourceCulture);

        public static string CKR_PIN_EXPIRED => ResourceManager.GetString("CKR_PIN_EXPIRED", resourceCulture);

        public static string CKR_PIN_INCORRECT => ResourceManager.GetString("CKR_PIN_INCORRECT", resourceCulture);

        public static string CKR_PIN_INVALID => ResourceManager.GetString("CKR_PIN_INVALID", resourceCulture);

        public static string CKR_PIN_LEN_RANGE => ResourceManager.GetString("CKR_PIN_LEN_RANGE", resourceCulture);

        public static string CKR_PIN_LOCKED => ResourceManager.GetString("CKR_PIN_LOCKED", resourceCulture);

        public static string CKR_SESSION_CLOSED => ResourceManager.GetString("CKR_SESSION_CLOSED", resourceCulture);

        public static string CKR_SESSION_COUNT => ResourceManager.GetString("CKR_SESSION_COUNT", resourceCulture);

        public static string CKR_SESSION_EXISTS => ResourceManager.GetString("CKR_SESSION_EXISTS", resourceCulture);

        public static string CKR_SLOT_ID_INVALID => ResourceManager.GetString("CKR_SLOT_ID_INVALID", resourceCulture);

        public static string CKR_USER_ALREADY_LOGGED_IN => ResourceManager.GetString("CKR_USER_ALREADY_LOGGED_IN", resourceCulture);

        public static string CKR_USER_ANOTHER_ALREADY_LOGGED_IN => ResourceManager.GetString("CKR_USER_ANOTHER_ALREADY_LOGGED_IN", resourceCulture);

        public static string CKR_USER_NOT_LOGGED_IN => ResourceManager.GetString("CKR_USER_NOT_LOGGED_IN", resourceCulture);

        public static string CKR_USER_PIN_NOT_INITIALIZED => ResourceManager.GetString("CKR_USER_PIN_NOT_INITIALIZED", resourceCulture);

        public static string Error => ResourceManager.GetString("Error", resourceCulture);

        /// <summary>
        /// Two keys for Firefox-related messages.
        /// </summary>
        public static string Firefox_Error => ResourceManager.GetString("Firefox_Error", resourceCulture);

        public static string Firefox_NoProfile => ResourceManager.GetString("Firefox_NoProfile", resourceCulture);

        /// <summary>
        /// Messages for rejecting a new PIN, one per failed check named in the key.
        /// </summary>
        public static string NewPin_PinsDoNotMatch => ResourceManager.GetString("NewPin_PinsDoNotMatch", resourceCulture);

        public static string NewPin_UnsafePin => ResourceManager.GetString("NewPin_UnsafePin", resourceCulture);

        public static string NewPin_WrongCharacter => ResourceManager.GetString("NewPin_WrongCharacter", resourceCulture);

        public static string No => ResourceManager.GetString("No", resourceCulture);

        public static string OK => ResourceManager.GetString("OK", resourceCulture);

        public static string Warning => ResourceManager.GetString("Warning", resourceCulture);

        public static string Yes => ResourceManager.GetString("Yes", resourceCulture);
    }
}
