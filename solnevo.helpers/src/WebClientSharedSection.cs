/*
 * Shared client session state for the web service: tokens, encryption material, clip and site
 * details, remote version info and a startup error code. Construction creates a fresh AES-256 key
 * and IV, sets the RSA options and looks up a local IPv4 address. The auth and refresh tokens go
 * through the base class's _la.access wrapper, which receives the locked flag, while the other
 * properties read and write their fields directly.
 */
using sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace solnevo
{
    public class WebClientSharedSection : SharedSection<WebClientSharedSection>
    {
        private string _auth = "";
        private string _refresh = "";

        /// <summary>
        /// Random per-instance AES key and IV filled by genPrivateAes and exposed as hex through
        /// PrivateKeyInfo.
        /// </summary>
        private byte[]? _privateKeyAes256;
        private byte[]? _privateIVAes256;
        private byte[]? _publicRSAKey;

        private int _masked;
        private string _clipFileName = "";

        private bool _clipExpired = false;

        private string _rserial = "";

        private string _user = "";
        private string _siteAddress = "";
        private List<int> _channels = [];

        private EncryptionOptionJson? _rsaEncryptionOption;

        private string _localAddress = "";

        private string _remoteAppVersion = "";
        private string _remoteBundleVersion = "";
        /// <summary>
        /// Source bytes for AesKey and AesIV, which read slices of it in a fixed order rather than
        /// using it whole.
        /// </summary>
        private static readonly byte[] SHUFFLED_KEY =
        [
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        ];

        public WebClientSharedSection() : base()
        {
            // Key generation runs first, so PrivateKeyInfo has material as soon as the object
            // exists. If generation throws, the failure is logged and the key fields stay null.
            genPrivateAes();
            _rsaEncryptionOption = new EncryptionOptionJson()
            {
                not_use_oaep = false,
                not_use_oaephash = true,
            };

            _localAddress = getLocalIpAddress();
            // An empty address does not stop construction. It is only logged, and LocalAddress can
            // be set later.
            if (_localAddress.isNullOrEmpty())
            {
                Profile.printWeb(-1, $"CAUTION CANNOT GET LOCAL IP ADDRESS!");
            }
        }

        /// <summary>
        /// Returns true only when RemoteAppVersion parses and is at most local. For example, remote
        /// "1.2.0" with local 1.3.0 gives true. An empty remote, a parse error or a null local
        /// gives false.
        /// </summary>
        public bool checkLocalAppVersion(Version? local)
        {
            var result = false;
            var remote = RemoteAppVersion;
            if (remote.isNullOrEmpty() == false)
            {
                //no effort with invalid format.
                try
                {
                    result = (new System.Version(remote) <= local);
                }
                catch (Exception e)
                {
                    Profile.printGeneral(-1, "Remote App Version Error : {0}", e.Message);
                }
            }
            return result;
        }
        /// <summary>
        /// Configures a provider with a 256-bit key and a 128-bit block only to draw a random
        /// 32-byte key and 16-byte IV. If the provider throws, it logs, returns false and keeps the
        /// previous values.
        /// </summary>
        public bool genPrivateAes()
        {
            var result = true;
            try
            {
                using (var aes = new System.Security.Cryptography.AesCryptoServiceProvider()
                {
                    KeySize = 256,
                    BlockSize = 128,
                    Mode = System.Security.Cryptography.CipherMode.CBC,
                    Padding = System.Security.Cryptography.PaddingMode.PKCS7
                })
                {
                    aes.GenerateKey();
                    aes.GenerateIV();

                    PrivateKeyAes256 = aes.Key;
                    PrivateIVAes256 = aes.IV;
                }
            }
            catch (Exception e)
            {
                Profile.printWeb(-1, $"WebClientSharedSection.genPrivateAes {e.Message}");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Walks the interfaces in system order and returns the first IPv4 unicast address of an
        /// interface that is up and whose description lacks "Hyper-V". Returns empty when no
        /// network is available or nothing matches.
        /// </summary>
        public String getLocalIpAddress()
        {
            var address = "";
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only the first IPv4 address of each interface is considered. If that
                    // interface is rejected, the loop moves on to the next interface.
                    var addr = networkInterface.GetIPProperties().UnicastAddresses?.FirstOrDefault(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork);
                    if (addr != null)
                    {
                        //https://stackoverflow.com/questions/24581298/how-to-get-the-current-running-network-interface-using-c-sharp
                        if (networkInterface.Description?.Contains("Hyper-V") != true
                            && networkInterface.OperationalStatus == OperationalStatus.Up)
                        {
                            address = addr.Address.ToString();
                            break;
                        }
                    }
                }
            }
            return address;
        }


        /// <summary>
        /// Reads the token through the base accessor, which receives the locked flag; the Auth
        /// property passes true.
        /// </summary>
        public string auth(bool locked = false)
        {
            return base._la.access(authImpl, locked: locked);
        }
        public string authImpl()
        {
            return _auth;
        }

        public string refresh(bool locked = false)
        {
            return base._la.access(refreshImpl, locked: locked);
        }
        public string refreshImpl()
        {
            return _refresh;
        }

        /// <summary>
        /// Startup error codes kept as a plain int in StartUpError: negative values are failures
        /// and NONE (0) means no error.
        /// </summary>
        public struct ERROR
        {
            public const int APP_VERSION_LOW = -2;
            public const int SERVICE_CONNECTION_FAILURE = -1;
            public const int NONE = 0;

            private int _value;
            public ERROR(int value)
            {
                this._value = value;
            }
            public static ERROR create()
            {
                return new ERROR(NONE);
            }
            public static implicit operator ERROR(int value)
            {
                return new ERROR(value);
            }
            public static implicit operator int(ERROR param)
            {
                return param._value;
            }
            /// <summary>
            /// NONE maps to empty text so it can be shown as no message. Any unlisted code, e.g. 5,
            /// becomes "Undefined Error".
            /// </summary>
            public override string ToString()
            {
                string content = "Undefined Error";
                switch (_value)
                {
                    case APP_VERSION_LOW:
                        content = "App Version Low";
                        break;
                    case SERVICE_CONNECTION_FAILURE: 
                        content = "Service Connection Failure";
                        break;
                    case NONE:
                        content = "";
                        break;
                }

                return content;
            }
        }

        /// <summary>
        /// Writes through the accessor with a leading true argument, unlike the read path, and
        /// returns the stored value.
        /// </summary>
        public string setAuth(string value, bool locked = false)
        {
            return base._la.access(true, setAuthImpl, value, locked: locked);
        }
        public string setAuthImpl(string value)
        {
            return _auth = value; 
        }

        public string setRefresh(string value, bool locked = false)
        {
            return base._la.access(true, setRefreshImpl, value, locked: locked);
        }
        public string setRefreshImpl(string value) 
        { 
            return _refresh = value; 
        }

        /// <summary>
        /// Assembles the key from slices of SHUFFLED_KEY in the order 24–31, 0–7, 16–23, 8–15. The
        /// "as List&lt;byte&gt;" cast with ?. yields null if addRange returns any other type.
        /// </summary>
        public byte[]? AesKey 
        { 
            get 
            {
                return (new List<byte>()
                    .addRange(SHUFFLED_KEY, 24, 31)
                    .addRange(SHUFFLED_KEY, 00, 07)
                    .addRange(SHUFFLED_KEY, 16, 23)
                    .addRange(SHUFFLED_KEY, 08, 15)
                    as List<byte>)
                    ?.ToArray();
            } 
        }
        /// <summary>
        /// Built from the same array as AesKey but takes only the 24–31 and 8–15 slices, so it
        /// shares bytes with the key.
        /// </summary>
        public byte[]? AesIV
        { 
            get 
            {
                return (new List<byte>()
                    .addRange(SHUFFLED_KEY, 24, 31)
                    .addRange(SHUFFLED_KEY, 08, 15)
                    as List<byte>)
                    ?.ToArray();
            } 
        }

        public string Auth { get { return auth(true); } set { setAuth(value, true); } }
        public string Refresh { get { return refresh(true); } set { setRefresh(value, true); } }

        public byte[]? PrivateKeyAes256 { get { return _privateKeyAes256; } set { _privateKeyAes256 = value; } }
        public byte[]? PrivateIVAes256 { get { return _privateIVAes256; } set { _privateIVAes256 = value; } }
        /// <summary>
        /// Builds a new object on each read from the current key and IV as hex, so it reflects any
        /// later genPrivateAes call.
        /// </summary>
        public KeyInformationJson PrivateKeyInfo 
        { 
            get 
            {
                return new KeyInformationJson()
                {
                    pk = PrivateKeyAes256.toHexString(),
                    iv = PrivateIVAes256.toHexString()
                };
            } 
        }


        public EncryptionOptionJson? RSAEncryptionOption { get { return _rsaEncryptionOption; } }

        public byte[]? PublicKeyRSA { get { return _publicRSAKey; } set { _publicRSAKey = value; } }

        public bool Masked { get { return _masked.toBool(); } set { _masked.set(value); } }
        public string ClipFileName { get { return _clipFileName; } set { _clipFileName = value; } }
        
        public bool ClipExpired { get { return _clipExpired; } set { _clipExpired = value; } }
        
        public string RSerial { get { return _rserial; } set { _rserial = value; } }

        public bool HasValidSerial { get { return !_rserial.isNullOrEmpty();} }
        
        public string User { get { return _user; } set { _user = value; } }
        public string SiteAddress { get { return _siteAddress; } set { _siteAddress = value; } }
        /// <summary>
        /// The getter returns the live list, so callers can change it in place; the setter replaces
        /// the reference.
        /// </summary>
        public List<int> Channels { get { return _channels; } set { _channels = value; } }

        public string LocalAddress { get { return _localAddress; } set { _localAddress = value; } }

        public string RemoteAppVersion { get { return _remoteAppVersion; } set { _remoteAppVersion = value; } }
        public string RemoteBundleVersion { get { return _remoteBundleVersion; } set { _remoteBundleVersion = value; } }

        /// <summary>
        /// Holds an ERROR code as a plain int, starting at NONE. Set it from the ERROR constants,
        /// e.g. SERVICE_CONNECTION_FAILURE (-1).
        /// </summary>
        private int _startUpError = ERROR.NONE;
        public int StartUpError { get { return _startUpError; } set { _startUpError = value; } }


    }
}
