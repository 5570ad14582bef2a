/*
 * Gives typed access to the library's embedded string resources. The resource manager is created
 * on first use and read by key, and only the Oid text is exposed.
 */
namespace NorsaVex.Pkcs11.Properties
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class _Resources
    {
        static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Never set here, so lookups pass a null culture, which ResourceManager treats as the
        /// current UI culture.
        /// </summary>
        static global::System.Globalization.CultureInfo resourceCulture;

        internal _Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager => resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("NorsaVex.Pkcs11.Properties._Resources", typeof(_Resources).Assembly));

        /// <summary>
        /// The OID names, one "oid,name" line each, lines ended by a carriage return.
        /// </summary>
        internal static string Oid => ResourceManager.GetString("Oid", resourceCulture);
    }
}
