/*
 * Gives typed access to the application's localized strings. A ResourceManager over the embedded
 * VelreTix.Properties.Resources table is created on first use. Each property looks up its key on
 * every read, using the culture set through Culture. The keys cover the app name, card and
 * connection errors, renewal log messages and the PIN unblock texts.
 */
namespace VelreTix.Properties
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    public class Resources
    {
        /// <summary>
        /// Cached after the first read of ResourceManager.
        /// </summary>
        static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Null until Culture is set; a null culture makes each lookup use the current UI culture.
        /// </summary>
        static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        /// Every member is static, so no instance is needed.
        /// </summary>
        internal Resources()
        {
        }

        /// <summary>
        /// The manifest name is the namespace-qualified resource file name; if the .resx is moved
        /// or renamed, lookups throw MissingManifestResourceException.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager => resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("VelreTix.Properties.Resources", typeof(Resources).Assembly));

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            // Setting it changes the language of every property read afterwards, without
            // recreating the manager.
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Each getter returns null when its key is found neither for the culture nor in its
        /// fallbacks.
        /// </summary>
        public static string AppName => ResourceManager.GetString("AppName", resourceCulture);

        public static string CardNotSupported => ResourceManager.GetString("CardNotSupported", resourceCulture);

        public static string ExceptionWrongScheme => ResourceManager.GetString("ExceptionWrongScheme", resourceCulture);

        public static string ExceptionWrongUri => ResourceManager.GetString("ExceptionWrongUri", resourceCulture);

        /// <summary>
        /// The key string, not the property name, selects the entry, so a key renamed in the .resx
        /// must also be renamed in its getter.
        /// </summary>
        public static string GeneralErrorWorkingWithCard => ResourceManager.GetString("GeneralErrorWorkingWithCard", resourceCulture);

        public static string Info_CertExpired => ResourceManager.GetString("Info_CertExpired", resourceCulture);

        public static string Info_CertRenewalMessage => ResourceManager.GetString("Info_CertRenewalMessage", resourceCulture);

        public static string IssueCertificateLog_DeleteOldCertificate => ResourceManager.GetString("IssueCertificateLog_DeleteOldCertificate", resourceCulture);

        public static string NoConnection => ResourceManager.GetString("NoConnection", resourceCulture);

        public static string RenewCertLog_CertNotFound => ResourceManager.GetString("RenewCertLog_CertNotFound", resourceCulture);

        public static string RenewCertLog_DeletingUnusedKeys => ResourceManager.GetString("RenewCertLog_DeletingUnusedKeys", resourceCulture);

        public static string RenewCertLog_ErrorOccurred_CallSupport => ResourceManager.GetString("RenewCertLog_ErrorOccurred_CallSupport", resourceCulture);

        public static string RenewCertLog_PreparingRequest => ResourceManager.GetString("RenewCertLog_PreparingRequest", resourceCulture);

        public static string RenewCertLog_RequestingFromServer => ResourceManager.GetString("RenewCertLog_RequestingFromServer", resourceCulture);

        public static string RenewCertLog_SavingTheCertificate => ResourceManager.GetString("RenewCertLog_SavingTheCertificate", resourceCulture);

        public static string RenewCertLog_ServerError => ResourceManager.GetString("RenewCertLog_ServerError", resourceCulture);

        public static string RenewCertLog_Successful => ResourceManager.GetString("RenewCertLog_Successful", resourceCulture);

        public static string RenewCertLog_WaitLongProcess => ResourceManager.GetString("RenewCertLog_WaitLongProcess", resourceCulture);

        public static string TokenNotPresent => ResourceManager.GetString("TokenNotPresent", resourceCulture);

        public static string UnblockPin_PinUnblocked => ResourceManager.GetString("UnblockPin_PinUnblocked", resourceCulture);

        public static string UnlockPin => ResourceManager.GetString("UnlockPin", resourceCulture);

        public static string WrongPukLength => ResourceManager.GetString("WrongPukLength", resourceCulture);
    }
}
