/*
 * Loads vendor PKCS#11 libraries through NCryptoki and runs token operations on certificates, RSA
 * keys and an SO PIN data object. A static constructor sets the library licence and creates a
 * shared, initially empty list. InitCryptokiFiles then probes each vendor's driver at fixed
 * candidate paths and appends every library that initialises to that list. Callers open a session
 * on a slot, and the session extension methods search, create and destroy token objects. Library
 * return codes go through CheckResult, which turns any non-OK code into a Pkcs11Exception, and the
 * current user's Windows certificate store is used to import and test certificates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.IO;
using Cryptware.NCryptoki;
using System.Security.Cryptography;

using BC =  Org.BouncyCastle;
using NCryptoki = Cryptware.NCryptoki;


namespace NorsaVex.Pkcs11
{
	/// <summary>
	/// Static, so its state (the loaded library list and the FoundSoPin flag) is process-wide and
	/// shared by every caller and thread.
	/// </summary>
	public static class Pkcs11
	{
		/// <summary>
		/// Value of CKA_APPLICATION that tags the SO PIN data object. CreateSoPinObject writes it
		/// and the default FindSoPinObject search filters on it, so both must use the same string.
		/// </summary>
		const string SoPinApplication = "SO_PIN_APPLICATION";

		/// <summary>
		/// Runs once, before the class is first used, so licensee and product key are both assigned
		/// before InitCryptoki builds any Cryptoki instance.
		/// </summary>
		static Pkcs11()
		{
            Cryptoki.Licensee = @"LICENSEE_PLACEHOLDER";
            // The product key is the base64-decoded bytes XORed, byte by byte, with a
            // pseudo-random sequence from a fixed seed. A fixed seed gives the same sequence on
            // every run, so the resulting key is also the same each time.
            byte[] key = Convert.FromBase64String("UExBQ0VIT0xERVI=");
            byte[] xor = new byte[key.Length];
            // xor has the same length as key, so each key byte is paired with exactly one
            // generated byte.
            new Random(1283712).NextBytes(xor);
            for(int i=0;i<key.Length;i++)
                key[i] ^= xor[i];
            Cryptoki.ProductKey = Encoding.ASCII.GetString(key);
			// Starts empty. InitCryptokiFiles fills it, and only the private setter can replace
			// it, so every caller shares this one list instance.
			CryptokiFileList = new List<CryptokiFile>();
		}

		private static List<CryptokiFile> _cryptokiFileList = null;
	    /// <summary>
	    /// Loaded and initialised libraries, one entry per vendor path that succeeded. Further
	    /// InitCryptokiFiles calls append to it without clearing it, so the same vendor can appear
	    /// more than once.
	    /// </summary>
	    public static List<CryptokiFile> CryptokiFileList
	    {
	        get { return _cryptokiFileList; }
	        private set { _cryptokiFileList = value; }
	    }

		/// <summary>
		/// Retourne le constructeur du périphérique
		/// </summary>
		/// <param name="cryptokiFile"></param>
		/// <returns></returns>
		public static Manufacturer GetManufacturer(CryptokiFile cryptokiFile)
		{
			// Contains is an ordinal, case-sensitive match, so the stored file name must carry
			// exactly the casing tested here to be recognised; the HID driver's name is loaded in
			// several casings, so it is matched ignoring case.
			if (cryptokiFile.FileName.Contains(@"gclib.dll"))
				return Manufacturer.Gemalto;
			
            if (cryptokiFile.FileName.Contains(@"bit4ipki.dll"))
                return Manufacturer.Bit4Id;

            if (cryptokiFile.FileName.IndexOf("BixIdprot.dll", StringComparison.OrdinalIgnoreCase) >= 0)
                return Manufacturer.Hid;

            if (cryptokiFile.FileName.Contains("otp11.dll"))
                return Manufacturer.Oberthur;

            // Any name not matched above falls through to Utimaco, including both Utimaco paths,
            // which are never tested by name.
            return Manufacturer.Utimaco;
        }
		
		/// <summary>
		/// Retourne vrai s'il y a trop de certificats
		/// </summary>
		/// <param name="slot"></param>
		/// <param name="num"></param>
		/// <returns></returns>
		public static bool TooManyCertificates(this Slot slot, int num, CryptokiFile cryptokiFile)
		{
			// The limit depends on the vendor, taken from the library file name, not from the
			// token. num is a proposed count, and true means it is over that vendor's limit; for
			// example, on Bit4Id num 5 gives false and num 6 gives true.
			switch (GetManufacturer(cryptokiFile))
			{
				case Manufacturer.Gemalto:
					// Gemalto annonce 7 certificats par conteneur mais nous n'arrivons à en sauvegarder que 6...
					return (num > 7);
				case Manufacturer.Hid:
                    // HID models whose name contains "cards", in any case, allow up to 10
                    // certificates and other HID models up to 4, so num 5 is too many only for the
                    // latter. Reading slot.Token.Info requires a token in the slot.
                    if (slot.Token.Info.Model.ToLower().Contains("cards"))
                        return (num > 10);

                    return (num > 4);
				case Manufacturer.Bit4Id:
					// 10 = maximum théorique
					return (num > 5);
                case Manufacturer.Oberthur:
                    return (num > 2);
                // Utimaco and any other vendor value have no limit here.
                default:
					return false;
			}
		}

		/// <summary>
		/// Initialise les Cryptoki
		/// </summary>
		public static void InitCryptokiFiles(Manufacturer[] manufacturers = null)
		{
			// With no argument every vendor is probed in a fixed order, so loaded libraries are
			// appended as Bit4Id, Gemalto, HID, Utimaco, Oberthur.
			if (manufacturers == null)
			{
				GetBit4IdCryptoki(CryptokiFileList);
				GetGemaltoCryptoki(CryptokiFileList);
				GetHidCryptoki(CryptokiFileList);
				GetUtimacoCryptoki(CryptokiFileList);
                GetOberthurCryptoki(CryptokiFileList);
            }
			else
			{
				// Only the listed vendors are probed, in array order. A vendor that appears twice
				// is probed twice and can add a second entry.
				foreach (Manufacturer manufacturer in manufacturers)
				{
					switch (manufacturer)
					{
						case Manufacturer.Bit4Id:
							GetBit4IdCryptoki(CryptokiFileList);
							break;

						case Manufacturer.Gemalto:
							GetGemaltoCryptoki(CryptokiFileList);
							break;

						case Manufacturer.Hid:
							GetHidCryptoki(CryptokiFileList);
							break;

						case Manufacturer.Utimaco:
							GetUtimacoCryptoki(CryptokiFileList);
							break;

                        case Manufacturer.Oberthur:
                            GetOberthurCryptoki(CryptokiFileList);
                            break;
                    }
				}
			}
		}

		/// <summary>
		/// Initialise les Cryptoki BIT4ID
		/// </summary>
		/// <param name="cryptokiList"></param>
		public static void GetBit4IdCryptoki(List<CryptokiFile> cryptokiList)
		{
			// Tries the bare file name first, then one fixed relative path. Both failures are
			// swallowed, so a vendor that does not load adds nothing to the list and raises no
			// error.
			string bit4idCryptokiFilename = "bit4ipki.dll";

			try
			{
				// First try to use a local file
				cryptokiList.Add(new CryptokiFile(InitCryptoki(bit4idCryptokiFilename), bit4idCryptokiFilename, Manufacturer.Bit4Id));
			}
			catch
			{
				try
				{
					bit4idCryptokiFilename = @"(x86)\Bit4ID\bit4ipki.dll";
					cryptokiList.Add(new CryptokiFile(InitCryptoki(bit4idCryptokiFilename), bit4idCryptokiFilename, Manufacturer.Bit4Id));
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// Initialise les Cryptoki GEMALTO
		/// </summary>
		/// <param name="cryptokiList"></param>
		static void GetGemaltoCryptoki(List<CryptokiFile> cryptokiList)
		{
			// Three candidates are tried in order, and the first that initialises wins. The third,
			// bingclib.dll, still contains "gclib.dll", so GetManufacturer maps it to Gemalto too.
			try
			{
				// First try to use a local file
				string gemaltoCryptokiFilename = "gclib.dll";
				cryptokiList.Add(new CryptokiFile(InitCryptoki(gemaltoCryptokiFilename), gemaltoCryptokiFilename, Manufacturer.Gemalto));
			}
			catch {
				try
				{
					string gemaltoCryptokiFilename = @"(x86)\Gemplus\GemSAFE Libraries\gclib.dll";
					cryptokiList.Add(new CryptokiFile(InitCryptoki(gemaltoCryptokiFilename), gemaltoCryptokiFilename, Manufacturer.Gemalto));
				}
				catch {
					try
					{
						string gemaltoCryptokiFilename = @"(x64)\Gemplus\GemSAFE Libraries\bingclib.dll";
						cryptokiList.Add(new CryptokiFile(InitCryptoki(gemaltoCryptokiFilename), gemaltoCryptokiFilename, Manufacturer.Gemalto));
					}
					catch (Exception) {  }
				}
			}
		}
		
		/// <summary>
		/// Initialise les Cryptoki HID
		/// </summary>
		/// <param name="cryptokiList"></param>
		static void GetHidCryptoki(List<CryptokiFile> cryptokiList)
		{
			// AddCryptoki tries these in the listed order and keeps only the first that
			// initialises, so one call adds at most one HID entry. Only the third path is
			// absolute.
			string hidCryptokiFilename1 = @"CRYPTOKI2_LIBRARIES\BixIDPROT.dll";
			string hidCryptokiFilename2 = @"(x86)\HID Global\ActivID ActivClient\cryptoki2_libraries\BixIDPROT.dll";
			string hidCryptokiFilename3 = @"C:\Windows\System32\BixIdprot.dll";
			string hidCryptokiFilename4 = @"V37MSW\DLL\BixIDProt.dll";

			AddCryptoki(cryptokiList, new string[] { hidCryptokiFilename1, hidCryptokiFilename2, hidCryptokiFilename3, hidCryptokiFilename4 }, Manufacturer.Hid);
		}

		/// <summary>
		/// Initialise les Cryptoki Utimaco
		/// </summary>
		/// <param name="cryptokiList"></param>
		static void GetUtimacoCryptoki(List<CryptokiFile> cryptokiList)
		{
			// Two candidates, tried in order by AddCryptoki. GetManufacturer matches neither name
			// and reaches Utimaco through its default branch.
			string utimacoCryptokiFilename1 = @"EIToken\slib\CryptoCardPKCS.dll";
			string utimacoCryptokiFilename2 = @"C:\Program Files (x86)\Utimaco CAS\CryptoCardPKCS\PKCS11SW\CryptoCardPKCS.dll";

			AddCryptoki(cryptokiList, new string[] { utimacoCryptokiFilename1, utimacoCryptokiFilename2 }, Manufacturer.Utimaco);
		}

        /// <summary>
        /// Uses the same nested try pattern as the Gemalto loader across four otp11.dll locations.
        /// The first success wins and every failure is swallowed. Each path ends in otp11.dll,
        /// which is the name GetManufacturer matches for Oberthur.
        /// </summary>
        public static void GetOberthurCryptoki(List<CryptokiFile> cryptokiList)
        {
            try
            {
                string p11FileName = @"ABCryptoki_v4.3.1.118_Win_x64\otp11.dll";
                cryptokiList.Add(new CryptokiFile(InitCryptoki(p11FileName), p11FileName, Manufacturer.Oberthur));
            }
            catch
            {
                try
                {
                    string p11FileName = @"Oberthur_SHARE_CryptoKi_1.3.285.191911\otp11.dll";
                    cryptokiList.Add(new CryptokiFile(InitCryptoki(p11FileName), p11FileName, Manufacturer.Oberthur));
                }
                catch (Exception)
                {
                    try
                    {
                        string p11FileName = @"Program Files\Koresafe\ABCryptoki V4_0_2700058411_Windows_x64\otp11.dll";
                        cryptokiList.Add(new CryptokiFile(InitCryptoki(p11FileName), p11FileName, Manufacturer.Oberthur));
                    }
                    catch (Exception)
                    {
                        try
                        {
                            string p11FileName = @"Program Files\Koresafe\ABCryptoki V4_3_21617_10493_Windows_x64\otp11.dll";
                            cryptokiList.Add(new CryptokiFile(InitCryptoki(p11FileName), p11FileName, Manufacturer.Oberthur));
                        }
                        catch { }
                    }
                }
            }
        }
		
		/// <summary>
		/// Fonction générique d'ajout d'un Cryptoki à la liste
		/// </summary>
		/// <param name="manufacturer"></param>
		/// <param name="cryptokiList"></param>
		static void AddCryptoki(List<CryptokiFile> cryptokiList, string[] filenames, Manufacturer manufacturer)
		{
			// A successful Add is followed by break, so later paths are skipped. An exception from
			// InitCryptoki or from the CryptokiFile constructor moves on to the next path. If
			// every path fails, the list is left unchanged.
			foreach (string filename in filenames)
			{
				try
				{
					cryptokiList.Add(new CryptokiFile(InitCryptoki(filename), filename, manufacturer));
				}
				catch
				{
					continue;
				}

				break;
			}
		}

		/// <summary>
		/// Cette fonction appelle Cryptoki_Intialize()
		/// </summary>
		static Cryptoki InitCryptoki(string cryptokiFilename, bool checkFunctions = true)
		{
			// Callers treat any exception thrown here, a failed Initialize included, as "try the
			// next path".
			var objCryptoki = new Cryptoki(cryptokiFilename);
			// checkFunctions is passed straight to Initialize. Its return code is checked, so a
			// non-OK result throws and the instance never reaches the caller's list.
			int r = objCryptoki.Initialize(checkFunctions);
			CheckResult(r);
			return objCryptoki;
		}

		/// <summary>
		/// Cette fonction renvoi le contenu du support sélectionné
		/// </summary>
		/// <param name="session"></param>
		/// <returns></returns>
		public static NCryptoki.CryptokiCollection ListObjects(NCryptoki.Session session)
		{
			// An empty template matches every object visible to the session, and the second
			// argument caps the result at 100 objects.
			CryptokiCollection collection = new CryptokiCollection();
			return session.Objects.Find(collection, 100);
		}

		/// <summary>
		/// Création d'un CryptokiObject spécificque pour le SoPin
		/// </summary>
		/// <param name="session"></param>
		/// <param name="soPin"></param>
		/// <param name="soPinUnprotected"></param>
		/// <returns></returns>
		public static NCryptoki.CryptokiObject CreateSoPinObject(this NCryptoki.Session session, byte[] soPin, bool soPinUnprotected = false)
		{
			// Stores the SO PIN as a token object (CKA_TOKEN), so it outlives the session. It is
			// also a private object (CKA_PRIVATE), so reading it under PKCS#11 rules needs a
			// logged-in user. Its class, application and label are exactly the attributes that
			// FindSoPinObject's default search filters on.
			var template = new CryptokiCollection();
			template.Add(new ObjectAttribute(ObjFlags.CKA_CLASS, ObjFlags.CKO_DATA));
			template.Add(new ObjectAttribute(ObjFlags.CKA_APPLICATION, SoPinApplication));
			template.Add(new ObjectAttribute(ObjFlags.CKA_LABEL, "SO_PIN"));
			template.Add(new ObjectAttribute(ObjFlags.CKA_VALUE, soPin));
			template.Add(new ObjectAttribute(ObjFlags.CKA_TOKEN, true));
			template.Add(new ObjectAttribute(ObjFlags.CKA_PRIVATE, true));

			return session.Objects.Create(template);
        }

		/// <summary>
		/// Rechercher tous les certificats potentiellement disponibles sur le token
		/// </summary>
		/// <param name="session"></param>
		/// <returns></returns>
		public static IEnumerable<NCryptoki.X509Certificate> ScanCertificates(this NCryptoki.Session session, out Dictionary<string, NCryptoki.PrivateKey> privateKeys)
        {
            // Only token certificates are listed, not session objects. Cast throws if any object
            // found is not an NCryptoki.X509Certificate.
            var template = new CryptokiCollection { new ObjectAttribute(ObjFlags.CKA_CLASS, ObjFlags.CKO_CERTIFICATE) };
            template.Add(new ObjectAttribute(ObjFlags.CKA_TOKEN, true));

            // A null session throws instead of returning an empty list. privateKeys is assigned
            // only on the success path, as the out parameter allows when the method throws.
            if (session != null)
            {
                // ToList runs the certificate search to completion before the private-key scan
                // reuses the same session.
                var certificates = session.Objects.Find(template).Cast<NCryptoki.X509Certificate>().ToList();
                // Keys come back through the out parameter, keyed by the BitConverter text of
                // CKA_ID as built in ScanPrivateKeys.
                privateKeys = session.ScanPrivateKeys();

                return certificates;
            }
            throw new Exception("Scan() impossible, l'objet Session est null.");
        }

		public static Dictionary<string, NCryptoki.PrivateKey> ScanPrivateKeys(this NCryptoki.Session session)
		{
			// The template holds only the class, so both token and session private keys are
			// returned.
			CryptokiCollection template = new CryptokiCollection { new ObjectAttribute(ObjFlags.CKA_CLASS, ObjFlags.CKO_PRIVATE_KEY) };
			CryptokiCollection privateKeys = session.Objects.Find(template);
			Dictionary<string, NCryptoki.PrivateKey> privateKeyList = new Dictionary<string, NCryptoki.PrivateKey>();

			foreach (CryptokiObject obj in privateKeys)
			{
				NCryptoki.PrivateKey privateKey = (NCryptoki.PrivateKey)obj;
				// Keys with no label or no ID are skipped. The dictionary key is
				// BitConverter.ToString of the ID, so bytes 0x0A 0xFF give "0A-FF". When two keys
				// share an ID, only the first one found is kept.
				if (privateKey.Label != null && privateKey.ID != null)
				{
					if (!privateKeyList.ContainsKey(BitConverter.ToString(privateKey.ID)))
					{
						privateKeyList.Add(BitConverter.ToString(privateKey.ID), privateKey);
					}
				}
            }

			return privateKeyList;
		}

        public static Dictionary<string, NCryptoki.PublicKey> ScanPublicKeys(this NCryptoki.Session session)
        {
            // Same rules as ScanPrivateKeys: public keys with no label or ID are dropped, the
            // dictionary key is the dashed hex of CKA_ID, and the first key with a given ID wins.
            var template = new CryptokiCollection {new ObjectAttribute(ObjFlags.CKA_CLASS, ObjFlags.CKO_PUBLIC_KEY)};

            CryptokiCollection publicKeys = session.Objects.Find(template);
            var publicKeyList = new Dictionary<string, NCryptoki.PublicKey>();

            foreach (CryptokiObject obj in publicKeys)
            {
                var publicKey = (NCryptoki.PublicKey)obj;
                if (publicKey.Label != null && publicKey.ID != null)
                {
                    if (!publicKeyList.ContainsKey(BitConverter.ToString(publicKey.ID)))
                    {
                        publicKeyList.Add(BitConverter.ToString(publicKey.ID), publicKey);
                    }
                }
            }

            return publicKeyList;
        }

		/// <summary>
		/// Ouvre une session
		/// </summary>
		/// <param name="slot"></param>
		/// <returns></returns>
		public static Session OpenSession(NCryptoki.Slot slot)
		{
			// Returns null instead of throwing when there is no slot or no token, so callers must
			// test the result.
			if (slot != null && slot.Token != null)
			{
				return slot.Token.OpenSession();
			}
			return null;
		}

		/// <summary>
		/// Process-wide flag written by FindSoPinObject. The default search sets it on every call;
		/// the forced search sets it only when it finds a match.
		/// </summary>
		static bool _foundSoPin = false;

		/// <summary>
		/// Est-ce que le SoPin a été trouvé ?
		/// </summary>
		public static bool FoundSoPin 
		{
			get { return _foundSoPin; }
			set { _foundSoPin = value; }
		}
		
		/// <summary>
		/// Recherche l'objet contenant le SoPin
		/// </summary>
		/// <param name="session"></param>
		/// <param name="forceSearch"></param>
		/// <returns></returns>
		internal static CryptokiObject FindSoPinObject(this NCryptoki.Session session, bool forceSearch = false)
		{
			// Has two strategies. The default search matches the exact attributes
			// CreateSoPinObject writes and asks for at most one object. forceSearch scans all
			// objects for a secret key labelled SO_PIN. Either way, null is returned when nothing
			// matches.
			try
			{
				CryptokiCollection privateData;
				if (forceSearch)
				{
					// Certains Eseal perdent le SoPIN alors je les force tous :(
					var privateTemplate = new CryptokiCollection { };
					// An empty template matches every object, and up to 100 of them are examined.
					// The first secret key labelled SO_PIN is returned.
					privateData = session.Objects.Find(privateTemplate, 100);
					foreach (object enumerableObject in privateData)
					{
						var foundObject = enumerableObject as CryptokiObject;
						if (foundObject != null)
						{
							// Only CKO_SECRET_KEY objects are considered, so a CKO_DATA object
							// like the one CreateSoPinObject makes is not returned by this branch.
							if (foundObject.Class == ObjFlags.CKO_SECRET_KEY)
							{
								// CKO_SECRET_KEY
								var secretKey = foundObject as NCryptoki.SecretKey;
								if (secretKey != null)
								{
									// The label comparison is exact and case-sensitive.
									if (secretKey.Label == "SO_PIN")
									{
										FoundSoPin = privateData.Count > 0;
										if (FoundSoPin)
											return secretKey;
									}
								}
							}
						}
					}
				}
				else 
				{
					var privateTemplate = new CryptokiCollection();
					privateTemplate.Add(new ObjectAttribute(ObjFlags.CKA_CLASS, ObjFlags.CKO_DATA));
					privateTemplate.Add(new ObjectAttribute(ObjFlags.CKA_APPLICATION, SoPinApplication));
					privateTemplate.Add(new ObjectAttribute(ObjFlags.CKA_LABEL, "SO_PIN"));
					privateTemplate.Add(new ObjectAttribute(ObjFlags.CKA_TOKEN, true));

					// Limited to one object, so if several data objects match, only the first the
					// token returns is used.
					privateData = session.Objects.Find(privateTemplate, 1);
					FoundSoPin = privateData.Count > 0;
					if (FoundSoPin)
						return (CryptokiObject)privateData[0];
				}
			}
			catch (CryptokiException cEx)
			{
				// Library errors keep their own error code inside the Pkcs11Exception, with a
				// translated message. Any other failure is wrapped with code 0 and kept as the
				// inner exception.
				throw new Pkcs11Exception(Tools.TranslateException(cEx), cEx.ErrorCode, cEx.InnerException);
			}
			catch (Exception ex)
			{
				throw new Pkcs11Exception("Impossible de chercher le SoPin", 0, ex);
			}
			return null;
		}

		/// <summary>
		/// Suppression de l'objet contenant le SoPin
		/// </summary>
		/// <param name="session"></param>
		internal static void ClearSoPinObject(this Session session)
		{
			// Uses the default, non-forced search, which also updates FoundSoPin. Nothing happens
			// when no SO PIN object is found.
			var privateData = FindSoPinObject(session);
			if (privateData != null)
			{
				// A secret key is not destroyed; its CKA_EXTRACTABLE attribute is set to false
				// instead. Any other object type is destroyed outright.
				if (privateData is SecretKey)
				{
					// Sous Etoken Estonie, on ne peut pas supprimer l'objet SoPin : on le rend unprotected
					// (Bizarrement ça ne marche pas avec mes cartes Etoken...)
					var secretKey = privateData as NCryptoki.SecretKey;
					if (secretKey != null) 
						secretKey.Attributes[ObjFlags.CKA_EXTRACTABLE].AttributeValue = false;
				}
				else
				{
					// Tout les autres supports autorisent la suppression de l'objet du SoPin
					session.Objects.Destroy(privateData);
				}
			}
		}

		/// <summary>
		/// Vérifie le résultat en considèrant le code 0 comme un succès
		/// </summary>
		/// <param name="result"></param>
		/// <param name="puk"></param>
		public static void CheckResult(int result, bool puk = false)
		{
			// Any value other than CKR_OK throws. puk only affects the translated message, and the
			// raw code is kept on the exception.
			if (result == (int)Flags.CKR_OK)
			{
				return;
			}

            throw new Pkcs11Exception(Tools.TranslateExceptionMessage(result, puk), result);
		}

		/// <summary>
		/// Supprime un certificat du ou des supports
		/// </summary>
		/// <param name="session"></param>
		/// <param name="certificate"></param>
		internal static void DestroyCertificate(this NCryptoki.Session session, NCryptoki.X509Certificate certificate)
		{
			// The Destroy result is checked, so a failure surfaces as a Pkcs11Exception.
			int r = session.Objects.Destroy(certificate);
			CheckResult(r);
		}


        /// <summary>
        /// Generate key pair 
        /// </summary>
        /// <param name="session"></param>
        /// <param name="commonName"></param>
        /// <param name="id"></param>
        /// <param name="keyLength"></param>
        /// <returns></returns>
        [Obsolete("Use GenerateRsaKeyPair")]
        public static NCryptoki.Key[] GenerateKeyPair(this NCryptoki.Session session, string commonName, string id, int keyLength = 2048)
        {
            // Both templates give the on-token RSA pair the same CKA_ID and label, which lets the
            // two halves be paired later. The id is caller-supplied here and has no default.
            var publicKeyTemplate = new CryptokiCollection
            {
                new ObjectAttribute(ObjFlags.CKA_CLASS, ObjFlags.CKO_PUBLIC_KEY),
                new ObjectAttribute(ObjFlags.CKA_TOKEN, true),
                new ObjectAttribute(ObjFlags.CKA_PRIVATE, false),
                new ObjectAttribute(ObjFlags.CKA_LABEL, commonName),
                new ObjectAttribute(ObjFlags.CKA_ID, id),
                new ObjectAttribute(ObjFlags.CKA_MODULUS_BITS, keyLength),

                new ObjectAttribute(ObjFlags.CKA_PUBLIC_EXPONENT, 65537),
            };

            // 65537 written as three big-endian bytes: 0x01 0x00 0x01 = 65536 + 0 + 1.
            byte[] publicExp = { 1, 0, 1 };
            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_PUBLIC_EXPONENT, publicExp));

            var privateKeyTemplate = new CryptokiCollection
            {
                new ObjectAttribute(ObjFlags.CKA_CLASS, ObjFlags.CKO_PRIVATE_KEY),
                new ObjectAttribute(ObjFlags.CKA_TOKEN, true),
                new ObjectAttribute(ObjFlags.CKA_PRIVATE, true),

                new ObjectAttribute(ObjFlags.CKA_SENSITIVE, true),

                new ObjectAttribute(ObjFlags.CKA_ID, id),
                new ObjectAttribute(ObjFlags.CKA_LABEL, commonName)
            };

            // Returns the library's Key array as is, without sorting it into public and private
            // halves.
            return session.GenerateKeyPair(Mechanism.RSA_PKCS_KEY_PAIR_GEN, publicKeyTemplate, privateKeyTemplate);
        }

        /// <summary>
        /// Holder for the two key objects returned by generation or import. Either property stays
        /// null if no key of that type was returned.
        /// </summary>
        public class RSAKeyPair
        {
            public RSAPublicKey RsaPublicKey { get; set; }
            public RSAPrivateKey RsaPrivateKey { get; set; }
        }

        public static RSAKeyPair GenerateRsaKeyPair(this Session session, string keyName, int keyLength = 2048, string label = null, string id = null, bool privateExtractable = false, bool forceEncryptDecryptParameter = false, bool oberthur = false)
        {
            // A null id becomes a fresh 32-hex-digit GUID string, while an empty string is kept.
            // Both templates use this one id.
            id = GetIdOrDefault(id);

            byte[] publicExp = { 1, 0, 1 };

            var publicKeyTemplate = new CryptokiCollection
            {
                new ObjectAttribute(ObjFlags.CKA_CLASS, ObjFlags.CKO_PUBLIC_KEY),
                new ObjectAttribute(ObjFlags.CKA_TOKEN, true),
                new ObjectAttribute(ObjFlags.CKA_PRIVATE, false),
                new ObjectAttribute(ObjFlags.CKA_ID, id),
                new ObjectAttribute(ObjFlags.CKA_MODULUS_BITS, keyLength),
                new ObjectAttribute(ObjFlags.CKA_PUBLIC_EXPONENT, publicExp)
            };

            // label replaces keyName when it is non-empty. The private template below uses the
            // same rule, so both halves always carry the same label.
            if (!string.IsNullOrEmpty(label))
                publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_LABEL, label));
            else
                publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_LABEL, keyName));

            // CKA_ENCRYPT is added only when forced, so otherwise the token's default applies. The
            // same goes for CKA_DECRYPT on the private key.
            if (forceEncryptDecryptParameter)
                publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_ENCRYPT, true));

            // One flag drives three attributes. Extractable keys are non-sensitive and modifiable;
            // non-extractable keys are sensitive and not modifiable.
            var privateKeyTemplate = new CryptokiCollection
            {
                new ObjectAttribute(ObjFlags.CKA_CLASS, ObjFlags.CKO_PRIVATE_KEY),
                new ObjectAttribute(ObjFlags.CKA_TOKEN, true),
                new ObjectAttribute(ObjFlags.CKA_PRIVATE, true),

                new ObjectAttribute(ObjFlags.CKA_SENSITIVE, !privateExtractable),
                new ObjectAttribute(ObjFlags.CKA_MODIFIABLE, privateExtractable),
                new ObjectAttribute(ObjFlags.CKA_EXTRACTABLE, privateExtractable),

                new ObjectAttribute(ObjFlags.CKA_ID, id)
            };

            if (!string.IsNullOrEmpty(label))
                privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_LABEL, label));
            else
                privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_LABEL, keyName));

            if (forceEncryptDecryptParameter)
                privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_DECRYPT, true));

            // Returned keys are sorted by runtime type, so their order in the array does not
            // matter. A key that is neither RSA type is ignored.
            Key[] keys = session.GenerateKeyPair(Mechanism.RSA_PKCS_KEY_PAIR_GEN, publicKeyTemplate, privateKeyTemplate);

            var keyPair = new RSAKeyPair();

            foreach (var key in keys)
            {
                if (key is RSAPublicKey)
                    keyPair.RsaPublicKey = key as RSAPublicKey;

                if (key is RSAPrivateKey)
                    keyPair.RsaPrivateKey = key as RSAPrivateKey;
            }

            return keyPair;
        }

        /// <summary>
        /// Only a null input is replaced. The GUID text has its dashes, and any braces, removed,
        /// leaving 32 hex digits.
        /// </summary>
        static string GetIdOrDefault(string idp)
        {
            string id = idp;
            if (idp == null)
            {
                id = Guid.NewGuid().ToString().Replace("-", "").Replace("{", "").Replace("}", "");
            }
            return id;
        }

        /// <summary>
        /// The templates limit use: the public key verifies but never wraps, the private key signs
        /// but never unwraps, and encrypt/decrypt follow the encrypt flag on both halves. The
        /// private key is always sensitive, and id is not defaulted here.
        /// </summary>
        public static Key[] GenerateKeyPairDigitalSignature(this Session session, string commonName, string id, int keyLength = 2048, bool encrypt = false)
        {
            var publicKeyTemplate = new CryptokiCollection
            {
                new ObjectAttribute(ObjFlags.CKA_CLASS, ObjFlags.CKO_PUBLIC_KEY), 
                new ObjectAttribute(ObjFlags.CKA_TOKEN, true), 
                new ObjectAttribute(ObjFlags.CKA_PRIVATE, false), 
                new ObjectAttribute(ObjFlags.CKA_LABEL, commonName), 
                new ObjectAttribute(ObjFlags.CKA_VERIFY, true), 
                new ObjectAttribute(ObjFlags.CKA_WRAP, false),
                new ObjectAttribute(ObjFlags.CKA_ENCRYPT, encrypt),
                new ObjectAttribute(ObjFlags.CKA_ID, id), 
                new ObjectAttribute(ObjFlags.CKA_MODULUS_BITS, keyLength)
            };

            byte[] publicExp = { 1, 0, 1 };
            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_PUBLIC_EXPONENT, publicExp));
            var privateKeyTemplate = new CryptokiCollection
            {
                new ObjectAttribute(ObjFlags.CKA_CLASS, ObjFlags.CKO_PRIVATE_KEY), 
                new ObjectAttribute(ObjFlags.CKA_TOKEN, true), 
                new ObjectAttribute(ObjFlags.CKA_PRIVATE, true),

               new ObjectAttribute(ObjFlags.CKA_SENSITIVE, true),
                new ObjectAttribute(ObjFlags.CKA_SIGN, true),

                new ObjectAttribute(ObjFlags.CKA_DECRYPT, encrypt), 
                new ObjectAttribute(ObjFlags.CKA_UNWRAP, false),
                new ObjectAttribute(ObjFlags.CKA_LABEL, commonName), 
                new ObjectAttribute(ObjFlags.CKA_ID, id)
            };
            return session.GenerateKeyPair(Mechanism.RSA_PKCS_KEY_PAIR_GEN, publicKeyTemplate, privateKeyTemplate);
        }

        /// <summary>
        /// The key material comes from the caller, and both objects are created directly with
        /// CKA_KEY_TYPE RSA. The public key is created first, so if creating the private key then
        /// throws, the public object stays on the token.
        /// </summary>
        public static RSAKeyPair ImportRsaKeyPair(this Session session, RSAParameters keyParams, string label, string id = null, bool privateKeyExtractable = false, bool forceEncryptDecryptParameter = false)
        {
            id = GetIdOrDefault(id);

            var publicKeyTemplate = new CryptokiCollection();

            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_CLASS, ObjFlags.CKO_PUBLIC_KEY));
            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_KEY_TYPE, ObjFlags.CKK_RSA));
            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_ID, id));
            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_LABEL, label));
            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_TOKEN, true));
            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_PRIVATE, false));
            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_MODULUS, keyParams.Modulus));
            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_PUBLIC_EXPONENT, keyParams.Exponent));

            if (forceEncryptDecryptParameter)
                publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_ENCRYPT, true));

            // Cast throws if the created object is not returned as an RSAPublicKey.
            RSAPublicKey publicKey = (RSAPublicKey)session.Objects.Create(publicKeyTemplate);

            var privateKeyTemplate = new CryptokiCollection();

            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_CLASS, ObjFlags.CKO_PRIVATE_KEY));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_KEY_TYPE, ObjFlags.CKK_RSA));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_ID, id));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_LABEL, label));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_TOKEN, true));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_PRIVATE, true));

            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_EXTRACTABLE, privateKeyExtractable));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_SENSITIVE, !privateKeyExtractable));

            // Each CRT field maps onto its PKCS#11 attribute: D to the private exponent, P and Q
            // to the primes, DP and DQ to the two exponents, and InverseQ to the coefficient.
            // These fields must be filled, as they are in an export that includes private
            // parameters.
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_MODULUS, keyParams.Modulus));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_PUBLIC_EXPONENT, keyParams.Exponent));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_PRIVATE_EXPONENT, keyParams.D));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_PRIME_1, keyParams.P));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_PRIME_2, keyParams.Q));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_EXPONENT_1, keyParams.DP));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_EXPONENT_2, keyParams.DQ));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_COEFFICIENT, keyParams.InverseQ));

            if (forceEncryptDecryptParameter)
                privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_DECRYPT, true));

            RSAPrivateKey privateKey = (RSAPrivateKey)session.Objects.Create(privateKeyTemplate);

            return new RSAKeyPair() {RsaPrivateKey = privateKey, RsaPublicKey = publicKey};
        }

        /// <summary>
        /// Uses the same templates as the RSAParameters overload but reads the values from another
        /// RSAKeyPair. Both RsaPublicKey and RsaPrivateKey must be set, and the private key's
        /// components must be readable.
        /// </summary>
        public static RSAKeyPair ImportRsaKeyPair(this Session session, RSAKeyPair keyParams, string label, string id = null, bool privateKeyExtractable = false, bool forceEncryptDecryptParameter = false)
        {
            id = GetIdOrDefault(id);

            var publicKeyTemplate = new CryptokiCollection();

            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_CLASS, ObjFlags.CKO_PUBLIC_KEY));
            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_KEY_TYPE, ObjFlags.CKK_RSA));
            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_ID, id));
            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_LABEL, label));
            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_TOKEN, true));
            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_PRIVATE, false));
            
            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_MODULUS, keyParams.RsaPublicKey.Modulus));
            publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_PUBLIC_EXPONENT, keyParams.RsaPublicKey.PublicExponent));
            
            if (forceEncryptDecryptParameter)
                publicKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_ENCRYPT, true));

            RSAPublicKey publicKey = (RSAPublicKey)session.Objects.Create(publicKeyTemplate);

            var privateKeyTemplate = new CryptokiCollection();

            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_CLASS, ObjFlags.CKO_PRIVATE_KEY));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_KEY_TYPE, ObjFlags.CKK_RSA));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_ID, id));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_LABEL, label));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_TOKEN, true));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_PRIVATE, true));

            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_EXTRACTABLE, privateKeyExtractable));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_SENSITIVE, !privateKeyExtractable));

            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_MODULUS, keyParams.RsaPrivateKey.Modulus));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_PUBLIC_EXPONENT, keyParams.RsaPrivateKey.PublicExponent));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_PRIVATE_EXPONENT, keyParams.RsaPrivateKey.PrivateExponent));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_PRIME_1, keyParams.RsaPrivateKey.Prime1));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_PRIME_2, keyParams.RsaPrivateKey.Prime2));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_EXPONENT_1, keyParams.RsaPrivateKey.Exponent1));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_EXPONENT_2, keyParams.RsaPrivateKey.Exponent2));
            privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_COEFFICIENT, keyParams.RsaPrivateKey.Coefficient));

            if (forceEncryptDecryptParameter)
                privateKeyTemplate.Add(new ObjectAttribute(ObjFlags.CKA_DECRYPT, true));

            RSAPrivateKey privateKey = (RSAPrivateKey)session.Objects.Create(privateKeyTemplate);

            return new RSAKeyPair() { RsaPrivateKey = privateKey, RsaPublicKey = publicKey };
        }

		/// <summary>
		/// Get Common Name of subject
		/// </summary>
		/// <param name="x500DistinguishedName"></param>
		/// <returns></returns>
		public static string GetCn(X500DistinguishedName x500DistinguishedName)
		{
			// Format(true) puts each RDN on its own line, and each line is split on '='. The first
			// line with exactly two parts whose name is CN wins, so "CN=Test User" gives "Test
			// User". A CN value that contains '=' splits into three parts and is skipped. With no
			// CN, the empty string is returned.
			using (StringReader stream = new StringReader(x500DistinguishedName.Format(true)))
			{
				string line;
				while ((line = stream.ReadLine()) != null)
				{
					line = line.Trim();
					string[] parts = line.Split('=');
					if (parts.Length == 2 && parts[0] == "CN")
						return parts[1];
				}
			}
			return "";
		}

		/// <summary>
		/// DeleteCertificateAndKeys
		/// </summary>
		/// <param name="session"></param>
		/// <param name="certificate"></param>
		public static void DeleteCertificateAndKeys(this Session session, X509Certificate2 certificate)
		{
			// Walks every object on the token once. RSA keys whose modulus equals the
			// certificate's public modulus are destroyed, and certificate objects with the same
			// thumbprint are destroyed. Objects are destroyed while the Find result is being
			// enumerated.
			var privateTemplate = new CryptokiCollection();
            foreach (CryptokiObject obj in session.Objects.Find(privateTemplate))
            {
                if (obj is NCryptoki.RSAPrivateKey)
                {
                    var privateKey = (obj as NCryptoki.RSAPrivateKey);
                    var modulus = privateKey.Modulus;
                    session.DestroyCertificateAndKeys(certificate, modulus, obj);
                }
                if (obj is NCryptoki.RSAPublicKey)
                {
                    var publicKey = (obj as NCryptoki.RSAPublicKey);
                    var modulus = publicKey.Modulus;
                    session.DestroyCertificateAndKeys(certificate, modulus, obj);
                }

                if (obj is NCryptoki.X509Certificate)
                {
                    var c = (obj as NCryptoki.X509Certificate);
                    if (c.CertificateValue != null)
                    {
                        var toCheckCert = new X509Certificate2(c.CertificateValue);
                        // The thumbprint is a hash of the whole certificate, so a different
                        // certificate over the same key is kept.
                        if (toCheckCert.Thumbprint == certificate.Thumbprint)
                        {
                            // Unlike key deletion, the Destroy result for a certificate is checked
                            // and throws on failure.
                            int r = session.Objects.Destroy(c);
                            CheckResult(r);
                        }
                    }
                }
            }
        }

		private static void DestroyCertificateAndKeys(this Session session, X509Certificate2 certificateToDestroy, IEnumerable<byte> toTestKey, CryptokiObject cryptokiObjectToDestroy)
		{
			if (session==null) {
				 throw new ArgumentNullException("Session is null!");
			}
			// Only certificates whose public key comes back as RSACryptoServiceProvider are
			// handled. For any other key type the method returns without destroying anything.
			RSACryptoServiceProvider prov = certificateToDestroy.PublicKey.Key as RSACryptoServiceProvider;
			if (prov == null) {
				return;
			}
			RSAParameters prms = prov.ExportParameters(false);
			// An exact byte-sequence match of the two moduli is the only test; the public exponent
			// is not compared.
			if (prms.Modulus.SequenceEqual(toTestKey)) {
				session.Objects.Destroy(cryptokiObjectToDestroy);
			}
		}

		/// <summary>
		/// Automatic certificates adder with x509Certificate2
		/// </summary>
		static public void AddCertificatesToStore(NCryptoki.X509Certificate certificateToImport, NCryptoki.RSAPrivateKey privateKey)
		{
			// Rebuilds a .NET certificate from the token's DER value and passes it on together
			// with privateKey.
			AddCertificatesToStore(new X509Certificate2(certificateToImport.CertificateValue), privateKey);
		}

		/// <summary>
		/// Automatic certificates adder with x509Certificate2
		/// </summary>
		static public void AddCertificatesToStore(X509Certificate2 certificateToImport, RSAPrivateKey privateKey)
		{
			// Adds to the current user's personal store. Close is in finally, so the store is
			// released even if Add throws.
			X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadWrite);
			try
			{
				store.Add(certificateToImport);
			}
			finally {

				store.Close();
			}
		}

        /// <summary>
        /// Round-trip check: finds exactly one valid certificate by thumbprint (the last argument
        /// is true), signs a SHA-1 hash with its private key and verifies the signature with the
        /// same key. It throws when the certificate is missing or duplicated, or when verification
        /// fails. The cast throws if the private key is not an RSACryptoServiceProvider.
        /// </summary>
        private static void TestInstalledCertificate(string thumbprint)
        {
			X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadWrite);
			try
			{
				X509Certificate2Collection col = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, true);
				if (col.Count == 1)
				{
					RSACryptoServiceProvider key = (RSACryptoServiceProvider)col[0].PrivateKey;
					SHA1Managed sha1Hash = new SHA1Managed();
					// UnicodeEncoding is UTF-16, so each character of the message adds two bytes
					// to the hashed data.
					UnicodeEncoding encoding = new UnicodeEncoding();
					byte[] data = encoding.GetBytes("Verify this signed data test message");
					byte[] startHash = sha1Hash.ComputeHash(data);
					// MapNameToOID turns the name SHA1 into its OID, which SignHash and VerifyHash
					// use to identify the hash algorithm.
					byte[] hashSigned = key.SignHash(startHash, CryptoConfig.MapNameToOID("SHA1"));
					if (!key.VerifyHash(startHash, CryptoConfig.MapNameToOID("SHA1"), hashSigned))
						throw new Exception("Verification failed");
				}
				else
				{
					throw new Exception("Certificate not found to Sign and verify");
				}
			}
			finally
			{
				store.Close();
			}
        }

        /// <summary>
        /// Wraps the token info flags in SlotFlags and returns its UserPinLocked value. The session
        /// must have a token.
        /// </summary>
        public static bool UserPinLocked(Session session)
        {
            var slotFlags = new SlotFlags((UInt32)session.Token.Info.Flags);
            return slotFlags.UserPinLocked;
        }
	}
}
