// Stand-in for the Taobao TOP SDK (not to be had): decrypting the masked buyer fields. A masked
// value reads "~" + Base64(AES-CBC(text)) + "~" + secret version + "~"; the secret comes from the
// gateway (taobao.top.secret.get) for the session, once per session and version.
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Top.Api.Request;

namespace Top.Api.Security
{
    public class SecurityClient
    {
        private readonly DefaultTopClient _client;
        private readonly string _randomNum;
        private readonly ConcurrentDictionary<string, byte[]> _secrets = new ConcurrentDictionary<string, byte[]>();

        public SecurityClient(DefaultTopClient client, string randomNum)
        {
            _client = client;
            _randomNum = randomNum;
        }

        /// <summary>
        /// Returns the plain text of a masked value; a value that is not masked comes back as it
        /// is. type is "Nick", "Phone" or "ORIGINAL". Throws SecretException when the gateway
        /// refuses the secret.
        /// </summary>
        public string Decrypt(string data, string type, string session)
        {
            var parts = data?.Split('~');
            if (parts == null || parts.Length != 4 || parts[0] != "" || parts[3] != "" || !long.TryParse(parts[2], out long version))
                return data;
            byte[] key = _secrets.GetOrAdd(session + "~" + version, _ => GetSecret(session, version));
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = new byte[16];
                byte[] cipher = Convert.FromBase64String(parts[1]);
                using (var dec = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private byte[] GetSecret(string session, long version)
        {
            var req = new TopSecretGetRequest { RandomNum = _randomNum, SecretVersion = version };
            var rsp = _client.Execute(req, session);
            if (rsp.IsError) throw new SecretException(rsp.ErrCode, rsp.ErrMsg, rsp.SubErrCode, rsp.SubErrMsg);
            return Convert.FromBase64String(rsp.Secret);
        }
    }

    public class SecretException : Exception
    {
        public string ErrorCode { get; }
        public string SubErrorCode { get; }

        public SecretException(string errorCode, string errorMsg, string subErrorCode, string subErrorMsg)
            : base(errorCode + " " + errorMsg + " " + subErrorCode + " " + subErrorMsg)
        {
            ErrorCode = errorCode;
            SubErrorCode = subErrorCode;
        }
    }

    public static class ErrorUtil
    {
        /// <summary>The gateway answers an unknown or expired session key with code 27.</summary>
        public static bool IsInvalidSessionkey(SecretException e)
        {
            return e?.ErrorCode == "27";
        }
    }
}

namespace Top.Api.Request
{
    public class TopSecretGetRequest : BaseTopRequest<Response.TopSecretGetResponse>
    {
        public string RandomNum { get; set; }
        public long? SecretVersion { get; set; }
        public override string GetApiName() => "taobao.top.secret.get";
    }
}

namespace Top.Api.Response
{
    public class TopSecretGetResponse : TopResponse
    {
        public string Secret { get; set; }
        public long SecretVersion { get; set; }
    }
}
