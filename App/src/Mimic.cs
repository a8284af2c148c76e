/*
 * Builds a test launch URI from a JSON file found relative to the current path. The file is read
 * whole, parsed into a JObject, and must supply non-empty userInfo, refresh and auth strings. Each
 * is base64-decoded and AES-256 decrypted with the shared key and IV, then placed in a protocol
 * parameter object with a fixed server endpoint. That object is serialized, encrypted,
 * base64-encoded and appended to the app's URI scheme; a missing or empty result at any step
 * leaves the return value null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using sdk;

namespace solnevo
{
    public static class Mimic
    {
        public  const string                TEST_REL_PATH           = @"\..\..\..\..\test\";

        public  const string                MIVENIX_TEST_JSON           = "mivenix_test.json";

        static public string getOCUriInput()
        {
            string input = null;

            // The stream is opened before the try, so a missing or locked file throws to the
            // caller rather than being logged; FileShare.None blocks other opens while it is read.
            using (FileStream fs = new FileStream(string.Format("{0}{1}{2}", Singleton<Environment_>.get().CurrentPath, TEST_REL_PATH, MIVENIX_TEST_JSON), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                try
                {

                    // An empty file skips all parsing and returns null.
                    var size                    = fs.Length.toInt32();
                    if(size > 0)
                    {
                        byte[] mem              = new byte[size];
                        // A short read returns null rather than parsing partial data.
                        if(size == fs.Read(mem, 0, size))
                        {
                            var testParamJson   = mem.utf8BytesToString();
                            if (false == testParamJson.isNullOrEmpty())
                            {
                                var jobj = (JObject)JsonConvert.DeserializeObject(testParamJson, solnevo.Json.SerializeSetting);
                                if (jobj != null)
                                {
                                    // Missing keys become empty strings, and any empty value skips
                                    // building the URI.
                                    string   userInfo               = jobj.ContainsKey("userInfo") ? (string)jobj["userInfo"] : "";
                                    string   refresh                = jobj.ContainsKey("refresh") ? (string)jobj["refresh"] : "";
                                    string   auth                   = jobj.ContainsKey("auth") ? (string)jobj["auth"] : "";

                                    if(false == userInfo.isNullOrEmpty() && false == refresh.isNullOrEmpty() && false == auth.isNullOrEmpty())
                                    {
                                        // Each stored value is base64-decoded, decrypted with the
                                        // shared key and IV, and read back as UTF-8 before it is
                                        // placed here.
                                        var ocInfo      = new MIVENIXProtocolParamJson
                                                        {
                                                            besvr = new MIVENIXWebServiceInfoJson
                                                            {
                                                                ip = "10.0.120.28",
                                                                port = 6443,
                                                            },
                                                            usr_info = (MIVENIXUserInfo)userInfo.fromBase64().decryptAES256(Singleton<WebClientSharedSection>.get().AesKey, Singleton<WebClientSharedSection>.get().AesIV).utf8BytesToString(),
                                                            jwt = new MIVENIXAuthJson
                                                            {
                                                                refresh = refresh.fromBase64().decryptAES256(Singleton<WebClientSharedSection>.get().AesKey, Singleton<WebClientSharedSection>.get().AesIV).utf8BytesToString(),
                                                                auth = auth.fromBase64().decryptAES256(Singleton<WebClientSharedSection>.get().AesKey, Singleton<WebClientSharedSection>.get().AesIV).utf8BytesToString()
                                                            }
                                                        };

                                        // The null-conditional chain yields an empty string if
                                        // serialization or encryption returns null, which leaves
                                        // input null.
                                        var ocInfoJson  = ocInfo.toJsonString()?.encryptAES256(Singleton<WebClientSharedSection>.get().AesKey, Singleton<WebClientSharedSection>.get().AesIV)?.toBase64() ?? "";

                                        if(false == ocInfoJson.isNullOrEmpty())
                                        {
                                            // The result is the scheme constant, then "://", then
                                            // the encrypted, base64-encoded payload.
                                            input       = String.Format("{0}{1}{2}", APP_ARG.URI_IMAGE_TESTER_MB_OC, "://", ocInfoJson);
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    // Exceptions from reading, parsing or decryption are logged by message only,
                    // and the method then returns null.
                    Profile.printGeneral(PKLib.EVENT_LEVEL.ERROR, e.Message);
                }
                return input;
            }
        }
    }
    
}
