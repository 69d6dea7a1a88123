/*
 * Demonstrates three cloud short-link calls that need no module: get a link from a UUID and token,
 * create one through GetLabelPrintInfo from a UUID and AppId, and look up a record by short URL.
 * Run requires the shared login, then calls the three in that order. Each call skips on its own
 * when an input is blank or contains "your_". Each checks a null response, success false and a
 * null result, in that order, before printing fields. The third call reads the configured
 * _demoShortUrl, not a URL printed by the earlier calls.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ElleLin;

namespace Calrebex.AuthCollection.Demo
{
    /// <summary>
    /// 配网短链相关云端 API 的调用示例（不经过串口模组）。
    /// 业务含义见 Calrebex.AuthCollection 集成文档 §2.8～§2.11；本类仅演示入口与日志输出。
    /// </summary>
    internal static class ShortLinkExample
    {
        /// <summary>请替换为真实 UUID（例如与设备绑定的配网场景一致）。</summary>
        public static string _demoUuid = "your_uuid";
        /// <summary>请替换为当前鉴权账号下真实 AppId。</summary>
        public static string _demoAppId = "your_appId";
        /// <summary>请替换为返回的 shortUrl。</summary>
        public static string _demoShortUrl = "your_short_url";

        /// <summary>运行短链相关示例；需先 <see cref="AuthCollectionExample.TryLogin"/> 成功。</summary>
        public static void Run()
        {
            // 云端登录与授权示例共用 AuthCollectionExample 中的账号与 _tokenID
            if (!AuthCollectionExample.TryLogin())
            {
                Console.WriteLine("[ShortLink] 跳过：云端登录未成功，请先配置 AuthCollectionExample 中的账号。");
                return;
            }

            Console.WriteLine();
            Console.WriteLine("========== 配网短链（云端）示例 ==========");

            DemonstrateGetShortLinkByUuid();
            DemonstrateCreateShortUrlByUuid();
            DemonstrateQueryAuthByShortUrl();

            Console.WriteLine("========== 配网短链示例结束 ==========");
            Console.WriteLine("说明：蓝牙授权流程中若 Token instructionsV2 含 short_link，库内将自动调用 GetShortLinkByUuid 并写入模组，见集成文档 §2.7。");
        }
        /// <summary>UUID + TokenId → 短链。</summary>
        public static void DemonstrateGetShortLinkByUuid()
        {
            Console.WriteLine("--- GetShortLinkByUuid：UUID + TokenId 获取配网短链 ---");
            // The token comes from AuthCollectionExample, and the UUID from this class.
            if (IsPlaceholder(AuthCollectionExample._tokenID) || IsPlaceholder(_demoUuid))
            {
                Console.WriteLine("[ShortLink] 跳过：请配置 AuthCollectionExample._tokenID 与 ShortLinkExample._demoUuid。");
                return;
            }

            var req = new ShortLinkByUuidReq
            {
                uuid = _demoUuid,
                tokenId = AuthCollectionExample._tokenID
            };
            // Called with interface version "1.0". A null return is reported as a network problem.
            var rsp = CalrebexCloudIf.GetShortLinkByUuid(req, "1.0");
            if (rsp == null)
            {
                Console.WriteLine("[ShortLink] GetShortLinkByUuid 返回 null，请检查网络。");
                return;
            }

            // Checked after the null test and before result, because a failed response may carry
            // no result.
            if (!rsp.success)
            {
                Console.WriteLine("[ShortLink] GetShortLinkByUuid 失败: " + rsp.errorCode + " " + rsp.errorMsg);
                return;
            }

            if (rsp.result == null)
            {
                Console.WriteLine("[ShortLink] GetShortLinkByUuid 成功但 result 为空。");
                return;
            }

            Console.WriteLine("[ShortLink] shortUrl=" + rsp.result.shortUrl + " deviceCode=" + rsp.result.deviceCode + " uuid=" + rsp.result.uuid);
        }

        /// <summary>UUID + AppId → 短链（GetLabelPrintInfo，保存数据）。</summary>
        public static void DemonstrateCreateShortUrlByUuid()
        {
            Console.WriteLine("--- GetLabelPrintInfo：按 UUID + AppId 生成短链 ---");
            if (IsPlaceholder(_demoUuid) || IsPlaceholder(_demoAppId))
            {
                Console.WriteLine("[ShortLink] 跳过：请配置 ShortLinkExample._demoUuid 与 _demoAppId。");
                return;
            }

            // One feature entry. Its code is the enum member's name taken from ToString, and its
            // extra parameters hold the AppId with saasNetwork turned off.
            var features = new List<LabelPrintInfoFeaturesModel>
            {
                 new LabelPrintInfoFeaturesModel
                {
                    code = LabelPrintInfoFeatureCode.pairingLink.ToString(),
                    extParam = new LabelPrintShortUrlFeatureExtParam
                    {
                        appId = _demoAppId,
                        saasNetwork = false
                    }
                }
            };
            // The request takes the feature list as a single JSON string built by Json.NET, not as
            // a list. The type is the name of the uuid enum member.
            var req = new LabelPrintInfoReq
            {
                type = LabelPrintInfoType.uuid.ToString(),
                value = _demoUuid,
                features = JsonConvert.SerializeObject(features)
            };
            var rsp = CalrebexCloudIf.GetLabelPrintInfo(req, "1.0");
            if (rsp == null)
            {
                Console.WriteLine("[ShortLink] GetLabelPrintInfo 返回 null，请检查网络。");
                return;
            }

            if (!rsp.success)
            {
                // A null errorMsg becomes empty, so the text can be appended to. Only the
                // short_url_different_appid error code gets an extra hint.
                string desc = rsp.errorMsg ?? string.Empty;
                if (rsp.errorCode == "short_url_different_appid")
                {
                    desc += "（请联系产品经理确认 AppId）";
                }
                Console.WriteLine("[ShortLink] 生成短链失败: " + rsp.errorCode + " " + desc);
            }
            else if (rsp.result == null)
            {
                Console.WriteLine("[ShortLink] 生成短链成功但 result 为空。");
            }
            else
            {
                Console.WriteLine("[ShortLink] shortUrl=" + rsp.result.shortUrl + " deviceCode=" + rsp.result.deviceCode);
            }
        }

        /// <summary>短链 → 授权记录（GetLabelPrintInfo，扫描）。</summary>
        public static void DemonstrateQueryAuthByShortUrl()
        {
            Console.WriteLine("--- GetLabelPrintInfo：按短链查询授权记录 ---");
            if (IsPlaceholder(_demoShortUrl))
            {
                Console.WriteLine("[ShortLink] 跳过：请配置 ShortLinkExample._demoShortUrl。");
                return;
            }

            // Same endpoint as the create call, but typed as shortUrl and with no features, so it
            // only looks up the record.
            var req = new LabelPrintInfoReq
            {
                type = LabelPrintInfoType.shortUrl.ToString(),
                value = _demoShortUrl
            };
            var rsp = CalrebexCloudIf.GetLabelPrintInfo(req, "1.0");
            if (rsp == null)
            {
                Console.WriteLine("[ShortLink] GetLabelPrintInfo 返回 null，请检查网络。");
                return;
            }

            if (!rsp.success)
            {
                Console.WriteLine("[ShortLink] 按短链查询失败: " + rsp.errorCode + " " + rsp.errorMsg);
                return;
            }

            if (rsp.result == null)
            {
                Console.WriteLine("[ShortLink] 查询成功但 result 为空。");
                return;
            }

            Console.WriteLine("[ShortLink] uuid=" + rsp.result.uuid + " deviceCode=" + rsp.result.deviceCode + "（其余字段见 LabelPrintInfoRsp.result）");
        }

        /// <summary>是否为占位字符串（空白或含 your_）。</summary>
        private static bool IsPlaceholder(string value)
        {
            // IsNullOrWhiteSpace runs first, so a null value returns true before IndexOf could be
            // called on it. The comparison ignores case: "YOUR_uuid" and "   " both return true.
            return string.IsNullOrWhiteSpace(value) || value.IndexOf("your_", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
