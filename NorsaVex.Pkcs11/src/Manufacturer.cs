/*
 * Names five manufacturers as enum values numbered 0 to 4 in order.
 */
namespace NorsaVex.Pkcs11
{
    public enum Manufacturer
    {
        Hid,
        Gemalto,
        Bit4Id,
        Utimaco,
        Oberthur
    }
}
