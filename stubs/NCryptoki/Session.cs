// Stand-in for the vendor's Cryptware.NCryptoki wrapper: sessions and token objects over
// Pkcs11Interop.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace Cryptware.NCryptoki
{
    public class Session
    {
        internal readonly ISession Inner;
        Mechanism _signMechanism;
        Key _signKey;

        internal Session(Token token, ISession inner)
        {
            Token = token;
            Inner = inner;
            IsOpen = true;
            Objects = new SessionObjects(this);
        }

        public Token Token { get; private set; }
        public SessionObjects Objects { get; private set; }
        public bool IsOpen { get; private set; }

        public bool IsLoggedIn
        {
            get
            {
                var state = Interop.Run(() => Inner.GetSessionInfo().State);
                return state == CKS.CKS_RO_USER_FUNCTIONS || state == CKS.CKS_RW_USER_FUNCTIONS || state == CKS.CKS_RW_SO_FUNCTIONS;
            }
        }

        public int Login(uint userType, string pin)
        {
            return Interop.Code(() => Inner.Login((CKU)userType, pin));
        }

        public int Login(uint userType, byte[] pin)
        {
            return Interop.Code(() => Inner.Login((CKU)userType, pin));
        }

        public void Logout()
        {
            Interop.Run(() => Inner.Logout());
        }

        public void Close()
        {
            Interop.Run(() => Inner.CloseSession());
            IsOpen = false;
        }

        public int InitPIN(string pin)
        {
            return Interop.Code(() => Inner.InitPin(pin));
        }

        /// <summary>Keeps the mechanism and key; the module is asked to sign when Sign is called.</summary>
        public int SignInit(Mechanism mechanism, Key key)
        {
            _signMechanism = mechanism;
            _signKey = key;
            // Always 0 in this stub: nothing reaches the module here, so a mechanism or key it
            // refuses shows up only as a CryptokiException from Sign, whereas PKCS#11's C_SignInit
            // reports such an error at this step.
            return 0;
        }

        public byte[] Sign(byte[] data)
        {
            return Interop.Run(() => Inner.Sign(Inner.Factories.MechanismFactory.Create(_signMechanism.Type), _signKey.Handle, data));
        }

        /// <summary>Returns the public key at 0 and the private key at 1.</summary>
        public Key[] GenerateKeyPair(Mechanism mechanism, CryptokiCollection publicKeyTemplate, CryptokiCollection privateKeyTemplate)
        {
            IObjectHandle publicKey = null, privateKey = null;
            Interop.Run(() => Inner.GenerateKeyPair(Inner.Factories.MechanismFactory.Create(mechanism.Type),
                ToInterop(publicKeyTemplate), ToInterop(privateKeyTemplate), out publicKey, out privateKey));
            return new[] { (Key)CryptokiObject.From(this, publicKey), (Key)CryptokiObject.From(this, privateKey) };
        }

        internal List<IObjectAttribute> ToInterop(CryptokiCollection template)
        {
            return template.Cast<ObjectAttribute>().Select(a => a.ToInterop(Inner.Factories.ObjectAttributeFactory)).ToList();
        }
    }

    public class SessionObjects
    {
        readonly Session _session;

        internal SessionObjects(Session session)
        {
            _session = session;
        }

        public CryptokiCollection Find(CryptokiCollection template)
        {
            return Wrap(Interop.Run(() => _session.Inner.FindAllObjects(_session.ToInterop(template))));
        }

        public CryptokiCollection Find(CryptokiCollection template, int maxObjects)
        {
            return Wrap(Interop.Run(() =>
            {
                _session.Inner.FindObjectsInit(_session.ToInterop(template));
                try
                {
                    return _session.Inner.FindObjects(maxObjects);
                }
                finally
                {
                    _session.Inner.FindObjectsFinal();
                }
            }));
        }

        public CryptokiObject Create(CryptokiCollection template)
        {
            return CryptokiObject.From(_session, Interop.Run(() => _session.Inner.CreateObject(_session.ToInterop(template))));
        }

        public int Destroy(CryptokiObject obj)
        {
            return Interop.Code(() => _session.Inner.DestroyObject(obj.Handle));
        }

        CryptokiCollection Wrap(IEnumerable<IObjectHandle> handles)
        {
            var collection = new CryptokiCollection();
            foreach (var handle in handles)
                collection.Add(CryptokiObject.From(_session, handle));
            return collection;
        }
    }

    public class CryptokiCollection : CollectionBase
    {
        public int Add(object item)
        {
            return List.Add(item);
        }

        public object this[int index]
        {
            get { return List[index]; }
        }
    }

    /// <summary>
    /// A template entry, or, when taken from CryptokiObject.Attributes, a live attribute whose new
    /// value is written to the token object.
    /// </summary>
    public class ObjectAttribute
    {
        CryptokiObject _owner;
        object _value;

        public ObjectAttribute(uint type, object value)
        {
            Type = type;
            _value = value;
        }

        public uint Type { get; private set; }

        public object AttributeValue
        {
            get { return _owner == null ? _value : _owner.Bytes((CKA)Type); }
            set
            {
                _value = value;
                if (_owner != null)
                    Interop.Run(() => _owner.Session.Inner.SetAttributeValue(_owner.Handle,
                        new List<IObjectAttribute> { ToInterop(_owner.Session.Inner.Factories.ObjectAttributeFactory) }));
            }
        }

        internal static ObjectAttribute Of(CryptokiObject owner, uint type)
        {
            return new ObjectAttribute(type, null) { _owner = owner };
        }

        internal IObjectAttribute ToInterop(Net.Pkcs11Interop.HighLevelAPI.Factories.IObjectAttributeFactory factory)
        {
            if (_value is bool) return factory.Create(Type, (bool)_value);
            if (_value is string) return factory.Create(Type, (string)_value);
            if (_value == null || _value is byte[]) return factory.Create(Type, (byte[])_value);
            return factory.Create(Type, System.Convert.ToUInt64(_value));
        }
    }

    public class AttributeCollection
    {
        readonly CryptokiObject _owner;

        internal AttributeCollection(CryptokiObject owner)
        {
            _owner = owner;
        }

        public ObjectAttribute this[uint type]
        {
            get { return ObjectAttribute.Of(_owner, type); }
        }
    }

    /// <summary>An object on the token, found or created as the class that fits its CKA_CLASS and type.</summary>
    public class CryptokiObject
    {
        internal Session Session;
        internal IObjectHandle Handle;

        public uint Class { get { return (uint)Read(CKA.CKA_CLASS).GetValueAsUlong(); } }

        public AttributeCollection Attributes { get { return new AttributeCollection(this); } }

        internal static CryptokiObject From(Session session, IObjectHandle handle)
        {
            var probe = new CryptokiObject { Session = session, Handle = handle };
            var objectClass = (CKO)probe.Class;
            bool rsa = (objectClass == CKO.CKO_PRIVATE_KEY || objectClass == CKO.CKO_PUBLIC_KEY)
                       && probe.Read(CKA.CKA_KEY_TYPE).GetValueAsUlong() == (ulong)CKK.CKK_RSA;
            CryptokiObject obj;
            switch (objectClass)
            {
                case CKO.CKO_CERTIFICATE:
                    obj = probe.Read(CKA.CKA_CERTIFICATE_TYPE).GetValueAsUlong() == (ulong)CKC.CKC_X_509 ? new X509Certificate() : new Certificate();
                    break;
                case CKO.CKO_PRIVATE_KEY:
                    obj = rsa ? new RSAPrivateKey() : new PrivateKey();
                    break;
                case CKO.CKO_PUBLIC_KEY:
                    obj = rsa ? new RSAPublicKey() : new PublicKey();
                    break;
                case CKO.CKO_SECRET_KEY:
                    obj = new SecretKey();
                    break;
                default:
                    obj = new CryptokiObject();
                    break;
            }
            obj.Session = session;
            obj.Handle = handle;
            return obj;
        }

        internal IObjectAttribute Read(CKA type)
        {
            return Interop.Run(() => Session.Inner.GetAttributeValue(Handle, new List<CKA> { type })[0]);
        }

        /// <summary>null when the token does not let the attribute be read.</summary>
        internal byte[] Bytes(CKA type)
        {
            var attribute = Read(type);
            return attribute.CannotBeRead ? null : attribute.GetValueAsByteArray();
        }

        internal string Text(CKA type)
        {
            var attribute = Read(type);
            return attribute.CannotBeRead ? null : attribute.GetValueAsString();
        }
    }

    public class Certificate : CryptokiObject
    {
    }

    public class X509Certificate : Certificate
    {
        public byte[] CertificateValue { get { return Bytes(CKA.CKA_VALUE); } }
        public byte[] ID { get { return Bytes(CKA.CKA_ID); } }
        public string Label { get { return Text(CKA.CKA_LABEL); } }
    }

    public class Key : CryptokiObject
    {
        public byte[] ID { get { return Bytes(CKA.CKA_ID); } }
        public string Label { get { return Text(CKA.CKA_LABEL); } }
    }

    public class PrivateKey : Key
    {
    }

    public class PublicKey : Key
    {
    }

    public class SecretKey : Key
    {
    }

    public class RSAPublicKey : PublicKey
    {
        public byte[] Modulus { get { return Bytes(CKA.CKA_MODULUS); } }
        public byte[] PublicExponent { get { return Bytes(CKA.CKA_PUBLIC_EXPONENT); } }
    }

    public class RSAPrivateKey : PrivateKey
    {
        public byte[] Modulus { get { return Bytes(CKA.CKA_MODULUS); } }
        public byte[] PublicExponent { get { return Bytes(CKA.CKA_PUBLIC_EXPONENT); } }
        public byte[] PrivateExponent { get { return Bytes(CKA.CKA_PRIVATE_EXPONENT); } }
        public byte[] Prime1 { get { return Bytes(CKA.CKA_PRIME_1); } }
        public byte[] Prime2 { get { return Bytes(CKA.CKA_PRIME_2); } }
        public byte[] Exponent1 { get { return Bytes(CKA.CKA_EXPONENT_1); } }
        public byte[] Exponent2 { get { return Bytes(CKA.CKA_EXPONENT_2); } }
        public byte[] Coefficient { get { return Bytes(CKA.CKA_COEFFICIENT); } }
    }
}
