// Stands in for the cloud server: the calls it answers (see CloudStandIn.cs), each computed from the request and the state.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Calrebex.Stubs.Cloud
{
    public partial class CloudStandIn
    {
        private Dictionary<string, Func<JObject, string, JToken>> Routes() => new Dictionary<string, Func<JObject, string, JToken>>
        {
            ["UserLogin"] = UserLogin,
            ["GetTokenInfo"] = GetTokenInfo,
            ["TokenAuth"] = (q, v) => Issue(Token((string)q["tokenId"]), q),
            ["s.pt.dev.production.token.auth"] = (q, v) => Issue(Token((string)q["tokenId"]), q),
            ["Auth"] = OrderAuth,
            ["s.pt.dev.production.auth"] = OrderAuth,
            ["AuthValidate"] = Validate,
            ["AuthCheckNew"] = Validate,
            ["TokenAuthValidate"] = Validate,
            ["TokenAuthCheckNew"] = Validate,
            ["GetWorkOrderByTokenId"] = (q, v) => OrderOfToken((string)Token((string)q["tokenId"])["info"]["id"])["orderCode"],
            ["QueryMacSN"] = QueryMacSN,
            ["ReportIMEI"] = (q, v) => { Record(OrderFor(q), (string)q["sn"])["imei"] = q["imei"]; return null; },
            ["GetErrorCodeInfo"] = (q, v) => new JObject
            {
                ["code"] = q["code"],
                ["desc"] = Data["errorCodes"][(string)q["code"] ?? ""]?[(string)q["lang"] ?? "zh"] ?? throw new Refusal("error_code_not_exist")
            },
            ["s.pt.dev.production.key.check"] = KeyCheck,
            ["TokenSnAssign"] = TokenSnAssign,
            ["GetShortLinkByUuid"] = (q, v) => LinkView(Link(UuidOfToken(q), null)),
            ["GetLabelPrintInfo"] = GetLabelPrintInfo,
            ["GetFindmyDataBySn"] = (q, v) => View(Assign("findmy", "sn:" + q["sn"])),
            ["GetFindmyDataByUuid"] = (q, v) => View(Assign("findmy", "uuid:" + AuthOf((string)q["uuid"])["uuid"])),
            ["ReportFindmyAtokenUsed"] = (q, v) => MarkUsed("findmy", q, "auuid"),
            ["GetHomeKitData"] = (q, v) => HomeKit(Assign("homekit", "sn:" + q["sn"])),
            ["GetHomeKitDataByUuid"] = (q, v) => HomeKit(Assign("homekit", "uuid:" + AuthOf((string)q["uuid"])["uuid"])),
            ["ReportHomekitDataUsed"] = (q, v) => MarkUsed("homekit", q, "auuid", "atoken"),
            ["QueryWorkOrderSupportHomekit"] = (q, v) => Has(OrderToken(q), "homekit"),
            ["GetFFSInfo"] = (q, v) => Wss(Assign("ffs", "sn:" + q["sn"])),
            ["TokenBSSGet"] = TokenBSSGet,
            ["TokenFFSGet"] = TokenFFSGet,
            ["TokenWSSGet"] = (q, v) => Wss(Assign("ffs", "wss:" + q["tokenId"] + ":" + Hex(4))),
            ["s.pt.production.getFfsBySn"] = GetFfsBySn,
            ["s.pt.dev.production.getFfsOrderConfig"] = (q, v) => new JObject
            {
                ["needFFS"] = Has(OrderToken(q), "ffs") ? "1" : "0",
                ["ffsPID"] = OrderToken(q)["info"]["productId"]
            },
            ["GetDeviceAuthResAssign"] = GetDeviceAuthResAssign,
            ["GetDeviceCertificateByUuid"] = (q, v) => Certificate(UuidOfToken(q)),
            ["GetGetBleMeshSign"] = (q, v) => new JObject
            {
                ["sign"] = EcSign(AuthOf((string)q["uuid"])["uuid"] + ":" + q["hash"]),
                ["publicKey"] = new JObject { ["x"] = Data["signKey"]["x"], ["y"] = Data["signKey"]["y"] }
            },
            ["GetModuleSign"] = (q, v) => new JObject
            {
                ["sign"] = "key" + Sign(Token((string)q["tokenId"])["info"]["id"] + ":" + Mac(q["mac"]) + ":" + q["firmwareName"]).Substring(0, 13)
            },
            ["GetSweeperSign"] = (q, v) => new JObject { ["sign"] = Sign(AuthOf((string)q["uuid"])["uuid"] + ":" + q["hash"]) },
            ["GetResByInstruction"] = (q, v) => new JObject
            {
                ["info"] = Has(Token((string)q["tokenId"]), (string)q["instruct"])
                    ? Url((string)Data["resources"][(string)q["instruct"]]) : throw new Refusal("instruction_not_support")
            },
            ["GetHotSpotPin"] = (q, v) => new JObject { ["pin_hotspot"] = View(Assign("hotspotPins", "uuid:" + UuidOfToken(q)["uuid"])) },
            ["GetNonInductiveInfo"] = GetNonInductiveInfo,
            ["s.pt.dev.telecom.getTelecomResBySn"] = (q, v) => View(Assign("telecom", "sn:" + q["Sn"])),
            ["s.pt.dev.telecom.support.by.ordercode"] = (q, v) => Has(OrderToken(new JObject { ["orderCode"] = q["OrderCode"] }), "telecom_direct_connect"),
            ["CheckAuthEnforceability"] = CheckAuthEnforceability,
            ["GetProductionInfoDetail"] = GetProductionInfoDetail,
            ["GetSdkVersion"] = GetSdkVersion,
        };

        private JToken UserLogin(JObject q, string v)
        {
            if (!Data["accounts"].Any(a => (string)a["username"] == (string)q["username"] && (string)a["password"] == (string)q["password"]))
                throw new Refusal("user_password_error");
            string session = Hex(16);
            sessions.Add(session);
            return session;
        }

        /// <summary>The token's info; file names of the data become download URLs with their MD5.</summary>
        private JToken GetTokenInfo(JObject q, string v)
        {
            var info = (JObject)Token((string)q["tokenId"])["info"].DeepClone();
            foreach (string key in new[] { "instructions", "instructionsV2", "cloudCapabilityList" })
            {
                if (info[key] == null) info[key] = new JArray();
            }
            foreach (string key in new[] { "firmwareConfigUrl", "powerParamFileUrl", "bootPictureUrl" })
            {
                string file = (string)info[key];
                if (string.IsNullOrEmpty(file) || file.Contains("://")) continue;
                info[key] = Url(file);
                if (key == "firmwareConfigUrl" && info["firmwareConfigMd5"] == null) info["firmwareConfigMd5"] = Md5(file);
            }
            return info;
        }

        /// <summary>Allocates one authorization from the token's quota.</summary>
        private JToken Issue(JObject token, JObject q)
        {
            string tokenId = (string)token["info"]["id"];
            if (Auths.Count(a => (string)a["tokenId"] == tokenId) >= (int)token["quota"]) throw new Refusal("token_quota_exhausted");
            string mac = Mac(q["mac"]);
            if (mac.Length != 12) mac = NextMac(token);
            var auth = new JObject
            {
                ["uuid"] = "cb" + Hex(8),
                ["accessKey"] = Hex(16),
                ["mac"] = mac,
                ["pskKey"] = Hex(16),
                ["requestId"] = q["requestId"],
                ["tokenId"] = tokenId,
                ["sn"] = q["sn"],
                ["muid"] = q["muid"],
                ["chipId"] = q["chipId"],
                ["validated"] = false
            };
            if ((bool?)token["certificate"] == true) auth.Merge(Certificate(auth));
            if ((bool?)token["structMac"] == true)
            {
                auth["structMac"] = new JArray(
                    new JObject { ["macPos"] = "1", ["mac"] = mac, ["authMac"] = "Y" },
                    new JObject { ["macPos"] = "2", ["mac"] = NextMac(token), ["authMac"] = "N" });
            }
            ((JArray)Data["auths"]).Add(auth);
            return auth.DeepClone();
        }

        /// <summary>Work-order authorization: the token is named, or found through the order holding the SN.</summary>
        private JToken OrderAuth(JObject q, string v)
        {
            string tokenId = (string)q["tokenId"];
            if (string.IsNullOrEmpty(tokenId))
            {
                tokenId = (string)Data["orders"].Children<JObject>().FirstOrDefault(o => o["records"].Any(r => (string)r["sn"] == (string)q["sn"]))?["tokenId"]
                    ?? throw new Refusal("order_not_exist");
            }
            JToken auth = Issue(Token(tokenId), q);
            // The SN's record of the work order holds the MAC authorized for it (QueryMacSN by SN finds it),
            // unless the MAC was one of the record's own.
            JObject order = Data["orders"].Children<JObject>().FirstOrDefault(o => (string)o["tokenId"] == tokenId);
            JObject rec = order != null && !string.IsNullOrEmpty((string)q["sn"]) ? Record(order, (string)q["sn"]) : null;
            if (rec != null && !((string)rec["mac"]).Split(',').Contains((string)auth["mac"]))
            {
                rec["mac"] = auth["mac"] + "," + rec["macMap"]["private_mac"][0];
                rec["macMap"]["public_mac"] = new JArray(auth["mac"]);
            }
            return auth;
        }

        /// <summary>Checks an issued authorization and counts it as validated.</summary>
        private JToken Validate(JObject q, string v)
        {
            // Zigbee/PLC modules send their MAC as the uuid: then the latest authorization of that MAC for the token counts.
            JObject auth = Auths.LastOrDefault(a => (string)a["mac"] == Mac(q["uuid"]) && (string.IsNullOrEmpty((string)q["tokenId"]) || (string)a["tokenId"] == (string)q["tokenId"]))
                ?? AuthOfDevice((string)q["uuid"]);
            bool same = (string)auth["accessKey"] == (string)q["accessKey"]
                && (string.IsNullOrEmpty((string)q["tokenId"]) || (string)q["tokenId"] == (string)auth["tokenId"])
                && (string.IsNullOrEmpty((string)q["mac"]) || Mac(q["mac"]) == (string)auth["mac"]);
            if (!same) throw new Refusal("auth_validate_fail");
            auth["validated"] = true;
            return new JObject
            {
                ["result"] = true,
                ["successAmount"] = Auths.Count(a => (string)a["tokenId"] == (string)auth["tokenId"] && (bool)a["validated"])
            };
        }

        private JObject OrderFor(JObject q) =>
            string.IsNullOrEmpty((string)q["orderCode"]) ? OrderOfToken((string)Token((string)q["tokenId"])["info"]["id"]) : Order((string)q["orderCode"]);

        private JObject OrderToken(JObject q) => Token((string)OrderFor(q)["tokenId"]);

        /// <summary>The SN record of an order; a new SN is recorded with two MACs and keys of its own.</summary>
        private JObject Record(JObject order, string sn)
        {
            JObject rec = order["records"].Children<JObject>().FirstOrDefault(r => (string)r["sn"] == sn);
            if (rec != null) return rec;
            JObject token = Token((string)order["tokenId"]);
            string pub = NextMac(token), priv = NextMac(token);
            rec = new JObject
            {
                ["sn"] = sn, ["mac"] = pub + "," + priv, ["imei"] = "", ["psk"] = Hex(16), ["jdSecretKey"] = Hex(16),
                ["macMap"] = new JObject { ["public_mac"] = new JArray(pub), ["private_mac"] = new JArray(priv) }
            };
            ((JArray)order["records"]).Add(rec);
            return rec;
        }

        private JToken QueryMacSN(JObject q, string v)
        {
            JObject order = OrderFor(q);
            string keyType = (string)q["keyType"] ?? "sn", key = (string)q["key"];
            if (keyType == "sn" && !string.IsNullOrEmpty(key)) Record(order, key);
            var found = order["records"].Children<JObject>()
                .Where(r => string.IsNullOrEmpty(key) || ((string)r[keyType] ?? "").Split(',').Contains(key)).ToList();
            int offset = (int?)q["offset"] ?? 0, limit = (int?)q["limit"] ?? 0;
            return new JObject
            {
                ["totalCount"] = found.Count,
                ["datas"] = new JArray(found.Skip(offset).Take(limit > 0 ? limit : found.Count))
            };
        }

        /// <summary>Compares the keys read from the module with those issued for the uuid (or product id + MAC).</summary>
        private JToken KeyCheck(JObject q, string v)
        {
            JObject auth = AuthOfDevice((string)q["uuid"]);
            foreach (JToken key in q["keys"] ?? new JArray())
            {
                string expected = ((string)key["type"]).ToLowerInvariant() == "chipsl" ? (string)auth["slPsk"] : (string)auth["pskKey"];
                if (expected != (string)key["val"]) throw new Refusal("key_check_fail");
            }
            return null;
        }

        /// <summary>
        /// The authorization a device names by its uuid or, for a module that keeps no uuid, by the token's production id
        /// (or product id) followed by its MAC: the latest one issued for that MAC.
        /// </summary>
        private JObject AuthOfDevice(string uuid) =>
            Auths.FirstOrDefault(a => (string)a["uuid"] == uuid)
            ?? Auths.LastOrDefault(a => new[] { "productionId", "productId" }.Select(k => (string)Token((string)a["tokenId"])["info"][k])
                .Any(p => !string.IsNullOrEmpty(p) && uuid != null && uuid.StartsWith(p) && Mac(uuid.Substring(p.Length)) == (string)a["mac"]))
            ?? throw new Refusal("uuid_not_exist");

        private JToken TokenSnAssign(JObject q, string v)
        {
            JObject token = Token((string)q["tokenId"]);
            int n = (int?)token["snNext"] ?? 1;
            token["snNext"] = n + 1;
            return (string)token["snPrefix"] + n.ToString("D6");
        }

        /// <summary>The authorization of a uuid, which must belong to the token when one is named.</summary>
        private JObject UuidOfToken(JObject q)
        {
            JObject auth = AuthOf((string)q["uuid"]);
            if (!string.IsNullOrEmpty((string)q["tokenId"]) && (string)Token((string)q["tokenId"])["info"]["id"] != (string)auth["tokenId"])
                throw new Refusal("uuid_not_exist");
            return auth;
        }

        /// <summary>The short link of a uuid, created once; a link bound to one app id refuses another.</summary>
        private JObject Link(JObject auth, string appId)
        {
            string uuid = (string)auth["uuid"];
            JObject link = Data["shortLinks"].Children<JObject>().FirstOrDefault(l => (string)l["uuid"] == uuid);
            if (link == null)
            {
                string code = Hex(4).ToUpperInvariant();
                link = new JObject { ["uuid"] = uuid, ["deviceCode"] = code, ["shortUrl"] = BaseUrl + "/s/" + code };
                ((JArray)Data["shortLinks"]).Add(link);
            }
            if (!string.IsNullOrEmpty(appId))
            {
                if (link["appId"] == null) link["appId"] = appId;
                else if ((string)link["appId"] != appId) throw new Refusal("short_url_different_appid");
            }
            return link;
        }

        private static JObject LinkView(JObject link) =>
            new JObject { ["shortUrl"] = link["shortUrl"], ["deviceCode"] = link["deviceCode"], ["uuid"] = link["uuid"] };

        private JToken GetLabelPrintInfo(JObject q, string v)
        {
            string value = (string)q["value"];
            switch ((string)q["type"])
            {
                case "uuid":
                    var features = string.IsNullOrEmpty((string)q["features"]) ? new JArray() : JArray.Parse((string)q["features"]);
                    string appId = (string)features.FirstOrDefault(f => (string)f["code"] == "pairingLink")?["extParam"]?["appId"];
                    return LinkView(Link(AuthOf(value), appId));
                case "shortUrl":
                    return LinkView(Data["shortLinks"].Children<JObject>().FirstOrDefault(l => (string)l["shortUrl"] == value || (string)l["deviceCode"] == value)
                        ?? throw new Refusal("short_url_not_exist"));
                default:
                    throw new Refusal("param_error");
            }
        }

        /// <summary>Marks the held pool record named by the request's fields (those it sends) as used.</summary>
        private JToken MarkUsed(string pool, JObject q, params string[] fields)
        {
            JObject rec = Data[pool].Children<JObject>().FirstOrDefault(r => r["assignedTo"] != null
                && ((string)r["assignedTo"] == "sn:" + q["sn"] || (string)r["assignedTo"] == "uuid:" + q["uuid"])
                && fields.All(f => string.IsNullOrEmpty((string)q[f]) || (string)r[f] == (string)q[f])) ?? throw new Refusal(pool + "_not_assigned");
            rec["used"] = true;
            return null;
        }

        private JToken HomeKit(JObject rec)
        {
            JObject view = View(rec);
            view["fileUrl"] = Url((string)rec["file"]);
            view["md5"] = Md5((string)rec["file"]);
            return view;
        }

        /// <summary>The WSS/BSS key set of an FFS record.</summary>
        private static JToken Wss(JObject rec) => new JObject
        {
            ["amazonUuid"] = rec["amazonUuid"], ["bssUuid"] = rec["bssUuid"], ["sn"] = rec["serialNumber"],
            ["devicePublicKey"] = rec["devicePublicKey"], ["devicePrivateKey"] = rec["devicePrivateKey"], ["certificateFile"] = rec["certificate"],
            ["manufacturerName"] = rec["manufacturerName"], ["deviceName"] = rec["deviceName"], ["productIndex"] = rec["productIndex"],
            ["deviceTypePublicKey"] = rec["deviceTypePublicKey"]
        };

        private JToken TokenBSSGet(JObject q, string v)
        {
            JObject rec = Assign("ffs", "token:" + Token((string)q["tokenId"])["info"]["id"] + ":" + Hex(4));
            return new JObject { ["serialNumber"] = rec["serialNumber"], ["bssAmazonUuid"] = rec["amazonUuid"], ["bssUuid"] = rec["bssUuid"] };
        }

        /// <summary>The FFS serial number of a uuid: the record its SN came from, else a new one.</summary>
        private JToken TokenFFSGet(JObject q, string v)
        {
            JObject auth = AuthOf((string)q["uuid"]);
            JObject rec = Data["ffs"].Children<JObject>().FirstOrDefault(r => r["assignedTo"] != null && (string)r["serialNumber"] == (string)auth["sn"])
                ?? Assign("ffs", "uuid:" + auth["uuid"]);
            return new JObject { ["serialNumber"] = rec["serialNumber"], ["bssAmazonUuid"] = rec["amazonUuid"], ["bssUuid"] = rec["bssUuid"] };
        }

        private JToken GetFfsBySn(JObject q, string v)
        {
            Order((string)q["orderCode"]);
            JObject rec = Assign("ffs", "sn:" + q["sn"]);
            string file = (string)rec["file"];
            return new JObject
            {
                ["pin"] = rec["pin"], ["privateKeyData"] = rec["privateKeyData"], ["sn"] = rec["serialNumber"],
                ["yubiKeyPublicKeyData"] = rec["yubiKeyPublicKeyData"],
                ["certificateFile"] = new JObject { ["url"] = Url(file), ["md5"] = Md5(file), ["size"] = new System.IO.FileInfo(System.IO.Path.Combine(filesDir, file)).Length }
            };
        }

        private JObject Certificate(JObject auth)
        {
            string cert = (string)Data["certificate"]["certificateContent"], key = (string)Data["certificate"]["privateKey"];
            return new JObject
            {
                ["certificateContent"] = cert, ["privateKey"] = key, ["crc32CertificateContent"] = Crc32(cert), ["crc32PrivateKey"] = Crc32(key)
            };
        }

        private JObject EcSign(string text) => new JObject { ["r"] = Sign("r:" + text), ["s"] = Sign("s:" + text) };

        /// <summary>
        /// extParam {hash}: a local certificate signing the hash; extParam {sl, publicKeyMatter}: the PSK of the security level,
        /// the register center, the device certificate and, for matter tokens, the matter resources of the uuid.
        /// </summary>
        private JToken GetDeviceAuthResAssign(JObject q, string v)
        {
            JObject auth = UuidOfToken(q);
            JObject ext = string.IsNullOrEmpty((string)q["extParam"]) ? new JObject() : JObject.Parse((string)q["extParam"]);
            if (ext["hash"] != null)
            {
                return new JObject
                {
                    ["local_certificate"] = new JObject
                    {
                        ["algorithm"] = "ECDSA", ["curve"] = "secp256r1", ["hash"] = ext["hash"],
                        ["publicKey"] = new JObject { ["x"] = Data["signKey"]["x"], ["y"] = Data["signKey"]["y"] },
                        ["sign"] = EcSign(auth["uuid"] + ":" + ext["hash"])
                    }
                };
            }
            if (auth["slPsk"] == null) auth["slPsk"] = Hex(16);
            JObject cert = Certificate(auth);
            var result = new JObject
            {
                ["psk"] = new JObject { ["pskKey"] = auth["slPsk"] },
                ["register_center"] = Data["registerCenter"].DeepClone(),
                ["device_certificate"] = new JObject { ["deviceCrt"] = cert["certificateContent"], ["crc32DeviceCrt"] = cert["crc32CertificateContent"] }
            };
            JObject token = Token((string)auth["tokenId"]);
            if (Has(token, "matter"))
            {
                JObject m = (JObject)Data["matter"];
                int seed = Crc32((string)auth["uuid"]) & 0x7FFFFFFF;
                var payload = (JObject)m["matterPayload"].DeepClone();
                payload["serialNumber"] = auth["sn"];
                payload["uniqueDeviceId"] = auth["uuid"];
                payload["discriminator"] = seed % 4096;
                payload["passcode"] = 10000000 + seed % 80000000;
                result["matter_resource"] = new JObject
                {
                    ["matterPayload"] = payload,
                    ["spakeParam"] = new JObject { ["salt"] = Sign("salt:" + auth["uuid"]), ["iterations"] = 1000, ["w0"] = Sign("w0:" + auth["uuid"]), ["l"] = Sign("l:" + auth["uuid"] + ext["publicKeyMatter"]) },
                    ["dacCrt"] = m["dacCrt"], ["crc32DacCrt"] = Crc32((string)m["dacCrt"]),
                    ["paiCrt"] = m["paiCrt"], ["crc32PaiCrt"] = Crc32((string)m["paiCrt"]),
                    ["cd"] = m["cd"]
                };
            }
            return result;
        }

        private JToken GetNonInductiveInfo(JObject q, string v)
        {
            JObject cfg = Data["nonInductive"].Children<JObject>().FirstOrDefault(c => (string)c["orderCode"] == (string)q["orderCode"])
                ?? throw new Refusal("non_inductive_not_exist");
            return new JObject
            {
                ["identificationValue"] = (string)cfg["identificationPrefix"] + q["sn"], ["channelCode"] = cfg["channelCode"],
                ["sn"] = q["sn"], ["customerProductModel"] = cfg["customerProductModel"]
            };
        }

        /// <summary>An efuse id may be produced under the first token that asks for it, and under no other.</summary>
        private JToken CheckAuthEnforceability(JObject q, string v)
        {
            string tokenId = (string)Token((string)q["tokenId"])["info"]["id"], efuse = (string)q["brunUuid"];
            JObject seen = Data["efuses"].Children<JObject>().FirstOrDefault(e => (string)e["efuseId"] == efuse);
            if (seen == null) ((JArray)Data["efuses"]).Add(new JObject { ["efuseId"] = efuse, ["tokenId"] = tokenId });
            return seen == null || (string)seen["tokenId"] == tokenId;
        }
    }
}
