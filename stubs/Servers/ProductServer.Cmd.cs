// The CMD api of the product server stand-in: string[] in (an optional "CMD", the sub-command
// name, its arguments), ServerToClientCommandEntity[] out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Api;
using EaseTalkClientServerShare.ShortcutLockShare;
using ErenLib;

namespace Servers
{
    public partial class ProductServer
    {
        /// <summary>
        /// The server's private key; the client holds its public half (MyStringConverter).
        /// </summary>
        private const string PrivateKeyXml = "<RSAKeyValue><Modulus>5LtFnPHSuERML+M/Y1CSEgblet9AEo3Tebri5ykFq3u8Ih9Wp8ZIKrrYdo7lheeOw7iWT7dR8gUv+Zd+gOES0DyjFHeqVJK/GjvGzDIBiNXci6GtCpvq6gPQ/2I4CdV9ejxrgjM/n3edbMoiJAUHuVEJeYWE8TrwSSjOgXiKWZE=</Modulus><Exponent>AQAB</Exponent><P>/gxcCch8ntA3o1/SV76Uda0x+aOlZ4dJPqago+/3gIAqr/oVCiGGed3Ppfv/fcU61hhLPODZY0RENnlKBiH29Q==</P><Q>5n0fH/Yn9dGpLeLG2Dy75w+xw4AgpX6no/Tm2Fb3fX3IGuJTyIfdprswhV1FabHXDp0lN0ogWNpPzfayUPberQ==</Q><DP>FUoL3HYEm3pvby10fw3lewcMjRL9pXNc2/cytwpA/2++JAkdAkBU+Jlx8ULw4iVJDO/0PiHJldv+q2H2phTqkQ==</DP><DQ>dI3vUGVVPczBRa/5J95GkwjvttIzMB1FPvcYSWxpCO+zYkzzW2PBZZAhcD+DW3iQLRawfC4i/2uekaPf9mtwnQ==</DQ><InverseQ>791R7DlQhqseitczGF7xmRAZC/jsR094KEQtvcXLHkEkAROKTikNgCa8NV3WPxrsdl6Cv78L8vQP7NUGxqzjeg==</InverseQ><D>s3DPff6gx3qdInxvACT3Uzkh0rFN/MBTBY6974dZMVzTDRn0y45ck1kd9HTKT7CHabhoA4XXvbygFHjq/4STUln/Syu8GMeMeby8lZ+i7a7oTLiXj7dinqeU4Mj9y4cAP2uxTcFeWpM7n1M6Vv9EunPbwXlhUS6mqissE9lWyqE=</D></RSAKeyValue>";

        private const int RsaBlockBytes = 128;

        /// <summary>Whether a shop's TOP session key (ssk) is held, by main nick (the TOP gateway's sessions).</summary>
        public Func<string, bool> HoldsSsk { get; set; }

        private string Cmd(HttpListenerContext ctx, string[] args)
        {
            var a = (args ?? new string[0]).ToList();
            if (a.Count > 0 && a[0] == ApiNameEnum.CMD.ToString()) a.RemoveAt(0);
            if (a.Count == 0) return Error("empty command");
            var name = a[0];
            var p = a.Skip(1).ToArray();
            if (name == ApiNameEnum.RobotProxy.ToString())
            {
                return Error("RobotProxy: no TOP session key is kept for " + Arg(p, 2));
            }
            CmdNameEnum cmd;
            if (!Enum.TryParse(name, out cmd)) return Error("unknown command " + name);
            switch (cmd)
            {
                case CmdNameEnum.XClientStart:
                    return XClientStart(Arg(p, 0));
                case CmdNameEnum.XCheckCpMode:
                    return Reply("false");
                case CmdNameEnum.XGetShortcutLock:
                    {
                        var s = GetLock(Arg(p, 0));
                        return Reply(null, new ServerLockState { IsLocked = s.IsLocked, PartFn = s.PartFn });
                    }
                case CmdNameEnum.XIsRegularBig:
                    return Reply("false");
                case CmdNameEnum.XIsPermitDown:
                    return Reply("true");
                case CmdNameEnum.XGetClientIp:
                    return Reply(ctx.Request.RemoteEndPoint.Address.ToString());
                case CmdNameEnum.XMisc:
                    return Reply("");
                case CmdNameEnum.XGetAlieditDownUrl:
                case CmdNameEnum.XGetOcrDownUrl:
                case CmdNameEnum.XGetWordDictDownUrl:
                    return Reply("false");
                case CmdNameEnum.XIsImageExist:
                    return Reply(File.Exists(FilePath(Arg(p, 1), Arg(p, 0))) ? "true" : "false");
                case CmdNameEnum.XGetUserRootKeywords:
                    return Reply(null, new string[0]);
                case CmdNameEnum.AddSensitiveWord:
                    Words("").Add(Arg(p, 0));
                    SaveState();
                    return Reply(null);
                case CmdNameEnum.RemoveSensitiveWord:
                    Words("").Remove(Arg(p, 1));
                    Words(Arg(p, 0)).Remove(Arg(p, 1));
                    SaveState();
                    return Reply(null);
                case CmdNameEnum.XTurnUnLock:
                    {
                        var s = GetLock(Arg(p, 1));
                        s.IsLocked = false;
                        s.Log.Add(DateTime.Now + " " + Arg(p, 0) + " unlock");
                        SaveState();
                        return Reply(string.IsNullOrEmpty(s.PartFn) ? "false" : "true", s.PartFn);
                    }
                case CmdNameEnum.XGetAllShortcutBackups:
                    {
                        var dir = Path.Combine(_dataDir, "files", TransferFileTypeEnum.LockOrWatchPart.ToString(), Safe(Arg(p, 0)));
                        var fns = Directory.Exists(dir) ? Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(x => x).ToArray() : new string[0];
                        return Reply(null, fns);
                    }
                case CmdNameEnum.XSendToClient:
                    {
                        var key = Arg(p, 0);
                        if (!_state.MessagesToClient.ContainsKey(key)) _state.MessagesToClient[key] = new List<string>();
                        _state.MessagesToClient[key].Add(Arg(p, 1));
                        SaveState();
                        return Reply("");
                    }
                case CmdNameEnum.XGetShortcutLockLog:
                    return Reply(string.Join(Environment.NewLine, GetLock(Arg(p, 0)).Log));
                case CmdNameEnum.XSskExists:
                    return Reply(HoldsSsk != null && HoldsSsk(Arg(p, 0)) ? "true" : "false");
                default:
                    return Error("unknown command " + name);
            }
        }

        private static string Arg(string[] p, int i)
        {
            return i < p.Length ? p[i] : null;
        }

        private static string Reply(string value, object tag = null)
        {
            return Ok(new[] { new ServerToClientCommandEntity { Value = value, Tag = tag } });
        }

        private List<string> Words(string user)
        {
            List<string> l;
            if (!_state.SensitiveWords.TryGetValue(user, out l)) _state.SensitiveWords[user] = l = new List<string>();
            return l;
        }

        private ShortcutLockShareState GetLock(string sellerPubMain)
        {
            ShortcutLockShareState s;
            if (!_state.Locks.TryGetValue(sellerPubMain ?? "", out s)) _state.Locks[sellerPubMain ?? ""] = s = new ShortcutLockShareState();
            return s;
        }

        /// <summary>
        /// The handshake: the client's RSA-encrypted ClientStartUploadEntity is decrypted and kept;
        /// the reply is the server clock in UTC ticks.
        /// </summary>
        private string XClientStart(string encrypted)
        {
            var cipher = Convert.FromBase64String(encrypted);
            using (var rsa = new RSACryptoServiceProvider())
            using (var ms = new MemoryStream())
            {
                rsa.FromXmlString(PrivateKeyXml);
                for (int i = 0; i < cipher.Length; i += RsaBlockBytes)
                {
                    var block = new byte[RsaBlockBytes];
                    Array.Copy(cipher, i, block, 0, RsaBlockBytes);
                    var plain = rsa.Decrypt(block, false);
                    ms.Write(plain, 0, plain.Length);
                }
                var ent = Util.DeserializeNoTypeName<ClientStartUploadEntity>(Encoding.UTF8.GetString(ms.ToArray()));
                if (ent.Key == null || ent.IV == null || string.IsNullOrEmpty(ent.CommuGuid)) return Error("bad client start");
                _state.Clients[ent.ClientId ?? ""] = ent;
                SaveState();
            }
            return Reply(DateTime.UtcNow.Ticks.ToString());
        }
    }
}
