/*
 * Groups a Cryptoki module with its library file name and manufacturer; Filter starts as null and
 * can be given CardInfo entries afterwards.
 */
using Cryptware.NCryptoki;

namespace NorsaVex.Pkcs11
{
    public class CryptokiFile
    {
        public Cryptoki Cryptoki { get; set; }
        public string FileName { get; set; }
        public Manufacturer Manufacturer { get; set; }
        public CardInfo[] Filter { get; set; }

        public CryptokiFile(Cryptoki cryptoki, string fileName, Manufacturer manufacturer)
        {
            Cryptoki = cryptoki;
            FileName = fileName;
            Manufacturer = manufacturer;
            Filter = null;
        }
    }
}
