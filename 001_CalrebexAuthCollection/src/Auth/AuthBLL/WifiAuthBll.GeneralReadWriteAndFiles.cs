/*
 * Exchanges configuration values, production test items and whole files with a device through
 * this.WifiComServer, which every method here shares. Each method returns a bool and passes its
 * failure text back through an out or ref string. A config write goes out as a single request when
 * the value fits in maxPackageSize, or else as a start, data and finish sequence of partition
 * requests. A config read sends the key with request Type 4. TransFileToDev chains
 * PrepairDownloadFile, GerneralDownloadFile and GeneralFinishDownload in that order, and each of
 * these reads the file from disk for itself.
 */
namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    using System;
    using System.IO;
    using System.Linq;
    using Calrebex.AuthCollection.Auth;
    using Calrebex.AuthCollection.Code;
    using Calrebex.AuthCollection.Enums;
    using Calrebex.AuthCollection.Model;
    using Calrebex.Module.ProtocolServer.WiFiCom;

    /// <summary>
    /// Authにおける、Auth通信を行うためのモジュール。
    /// </summary>
    public partial class WifiAuthBll
    {
        /// <summary>
        /// Writes value under the key's enum name and returns false at the first stage that fails.
        /// The error joins the stage's description with one of two firmware outcomes:
        /// FirmwareRetNull when the call itself returns false, FirmwareRetFail when the reply
        /// reports failure. crcCheck is sent only in the finish request, so it matters only on the
        /// partitioned path.
        /// </summary>
        public bool GeneralWrite(GeneralWriteOrReadEnum keyEnum ,string value,int maxPackageSize,out string error,int crcCheck = 0)
        {
            error = string.Empty;
            // rsp is shared by all three partition stages, while rsp1 belongs only to the
            // single-request path.
            var rsp = new Module.ProtocolServer.WiFiCom.BaseRsp();
            var rsp1 = new SetCurrencyConfigInfoRsp();
            var req = new SetCurrencyConfigInfoReq();
            req.Type = 0;
            req.Key = keyEnum.ToString();
            req.Value = value;
            // Length counts characters, not bytes, so a value exactly maxPackageSize long still
            // goes out as one request.
            if (value.Length > maxPackageSize)
            {
                GeneralConfigPartitionStartReq generalConfigPartitionStartReq = new GeneralConfigPartitionStartReq();
                generalConfigPartitionStartReq.key = keyEnum.ToString();
                generalConfigPartitionStartReq.size = value.Length;
                // Start announces the key and the total length before any slice is sent, and a
                // failure here aborts before any data goes out.
                if (this.WifiComServer.GeneralConfigWritePartitionStart(generalConfigPartitionStartReq,out rsp, 1, 5, 300))
                {
                    if (!rsp.Ret)
                    {
                        error = CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.StartWriteDataFail) + ":" + CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetFail);
                        return false;
                    }
                }
                else
                {
                    error = CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.StartWriteDataFail) + ":" + CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetNull);
                    return false;
                }
                // offsetValue is the character index of the next slice and is sent with each
                // slice. For example, 2500 characters with maxPackageSize 1000 send slices at
                // offsets 0, 1000 and 2000 with lengths 1000, 1000 and 500, and the loop ends when
                // the offset reaches 2500.
                int offsetValue = 0;
                while (offsetValue<value.Length)
                {
                   GeneralConfigPartitionDataReq generalConfigPartitionDataReq =new GeneralConfigPartitionDataReq();
                    int valueLength = Math.Min(value.Length-offsetValue,maxPackageSize);
                    generalConfigPartitionDataReq.key = keyEnum.ToString();
                    generalConfigPartitionDataReq.value = value.Substring(offsetValue,valueLength);
                    generalConfigPartitionDataReq.offset = offsetValue;
                    if (this.WifiComServer.GeneralConfigWritePartitionData(generalConfigPartitionDataReq,out rsp, 1, 5, 300))
                    {
                        // A null reply is treated the same as a reply whose Ret is false.
                        if (rsp==null||rsp?.Ret==false)
                        {
                            error = CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.TranslateDataFail) + ":" + CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetFail);
                            return false;
                        }
                    }
                    else
                    {
                        error = CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.TranslateDataFail) + ":" + CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetNull);
                        return false;
                    }
                    offsetValue += valueLength;
                }
                // Finish is reached only after every slice has been accepted, and it carries
                // crcCheck, which defaults to 0.
                GeneralConfigPartitionFinishReq generalConfigPartitionFinishReq =new GeneralConfigPartitionFinishReq();
                generalConfigPartitionFinishReq.key = keyEnum.ToString();
                generalConfigPartitionFinishReq.crc32 = value == null ? 0 : crcCheck;
                if (this.WifiComServer.GeneralConfigWritePartitionFinish(generalConfigPartitionFinishReq,out rsp, 1, 50, 300))
                {
                    if (rsp==null||rsp?.Ret==false)
                    {
                        error = CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.EndingDataFail) + ":" + CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetFail);
                        return false;
                    }
                }
                else
                {
                    error = CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.EndingDataFail) + ":" + CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetNull);
                    return false;
                }
            }
            else
            {
                // The req built above with Type 0 is sent only on this short path, and the
                // partitioned path never uses it.
                if (this.WifiComServer.SetCurrencyConfigInfo(req, out rsp1, 1, 5, 300))
                {
                    if (!rsp1.Ret)
                    {
                        error = CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetFail);
                        return false;
                    }
                }
                else
                {
                    error = CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetNull);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true with an empty value when the firmware succeeds but sends a null or empty
        /// Value. On a firmware failure, the error appends the reply's ErrCode and ErrMsg to the
        /// description.
        /// </summary>
        public bool GeneralRead(GeneralWriteOrReadEnum keyEnum,out string value,out string error)
        {
            error = "";
            value = "";
            GetCurrencyConfigInfoReq req = new GetCurrencyConfigInfoReq() { Type = 4, Key = keyEnum.ToString() };
            Module.ProtocolServer.WiFiCom.GetCurrencyConfigInfoRsp rsp;
            if (this.WifiComServer.GetCurrencyConfigInfo(req, out rsp, 1, 20, 200))
            {
                if (rsp.Ret)
                {
                    if (!string.IsNullOrEmpty(rsp.Value))
                    {
                        value = rsp.Value;
                    }
                }
                else
                {
                    error = Code.CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetFail) + rsp.ErrCode + " \n" + rsp.ErrMsg;
                    return false;
                }

            }
            else
            {
                error = Code.CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetNull);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Behaves like the other overload, except that invalue also travels as the request's
        /// Value.
        /// </summary>
        public bool GeneralRead(GeneralWriteOrReadEnum keyEnum,string invalue, out string value, out string error)
        {
            error = "";
            value = "";
            GetCurrencyConfigInfoReq req = new GetCurrencyConfigInfoReq() { Type = 4, Key = keyEnum.ToString(),Value=invalue };
            Module.ProtocolServer.WiFiCom.GetCurrencyConfigInfoRsp rsp;
            if (this.WifiComServer.GetCurrencyConfigInfo(req, out rsp, 1, 20, 200))
            {
                if (rsp.Ret)
                {
                    if (!string.IsNullOrEmpty(rsp.Value))
                    {
                        value = rsp.Value;
                    }
                }
                else
                {
                    error = Code.CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetFail) + rsp.ErrCode + " \n" + rsp.ErrMsg;
                    return false;
                }

            }
            else
            {
                error = Code.CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetNull);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sends the value as one request whatever its length, with no partitioning. Its timing
        /// arguments differ from the first overload, and a firmware failure adds ErrCode and ErrMsg
        /// to the error.
        /// </summary>
        public bool GeneralWrite(GeneralWriteOrReadEnum keyEnum, string value, out string error)
        {
            error = "";
            SetCurrencyConfigInfoReq req = new SetCurrencyConfigInfoReq() { Type = 0, Key = keyEnum.ToString(), Value = value };
            Module.ProtocolServer.WiFiCom.SetCurrencyConfigInfoRsp rsp;
            if (this.WifiComServer.SetCurrencyConfigInfo(req, out rsp, 1, 20, 150))
            {
                if (rsp.Ret)
                {
                    return true;
                }
                error = Code.CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetFail) + rsp.ErrCode + " \n" + rsp.ErrMsg;

            }
            else
            {
                error = Code.CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetNull);
            }
            return false;
        }
        /// <summary>
        /// A false return from the call gives FirmwareRetNull. A null reply or a Ret other than
        /// true gives FirmwareRetFail, and the ?? "" keeps error from being null if the lookup
        /// returns null.
        /// </summary>
        public bool GeneralWriteProduction(string testitem,string value, out string error)
        {
            error = "";
            ProductionGeneryWriteReq req = new ProductionGeneryWriteReq() { TestItem = testitem, Value = value };
            bool ret = WifiComServer.ProductionGeneryWrite(req, out var rsp, 1, 30, 200);
            if (!ret)
            {
                error = Code.CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetNull);
                return false;
            }
            if (rsp?.Ret != true)
            {
                error = Code.CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetFail) ?? "";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sends readValue with Type "string". The out value is set only when the call succeeds and
        /// Ret is true, and stays empty otherwise.
        /// </summary>
        public bool GeneralReadProduction(string testitem, string readValue,out string value, out string error)
        {
            value = "";
            error = "";
            ProductionGeneryReadReq req = new ProductionGeneryReadReq() {TestItem=testitem,Type = "string",Value = readValue};
            bool ret = WifiComServer.ProductionGeneryRead(req,out var rsp, 1, 30, 200);
            if (!ret)
            {
                error = Code.CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetNull);
                return false;
            }
            if (rsp?.Ret != true)
            {
                error = Code.CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.FirmwareRetFail) ?? "";
                return false;
            }
            value = rsp.Value;
            return true;
        }
        /// <summary>
        /// The three stages must run in this order: announce, then send the bytes, then finish. The
        /// first false return stops the chain. An exception from any stage, such as FileInfo.Length
        /// failing on a missing file, ends up as err's text.
        /// </summary>
        public bool TransFileToDev(string fileType, string filePath, string crc32, out string err)
        {
            err = string.Empty;

            try
            {
                var ret = this.PrepairDownloadFile(filePath, fileType, crc32, ref err);
                if (!ret)
                {
                    return false;
                }

                ret = this.GerneralDownloadFile(filePath, ref err);
                if (!ret)
                {
                    return false;
                }

                ret = this.GeneralFinishDownload(filePath, fileType, crc32, ref err);
                if (!ret)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
            }

            return false;
        }
        public bool PrepairDownloadFile(string filePath, string filetype, string crc32, ref string err)
        {
            // GetFileInfo replaces the preallocated data array and overwrites filesize with the
            // number of bytes read. Here the file is read only to check that it can be read before
            // the device is told about it.
            var filesize = GetFileSize(filePath);
            var data = new byte[filesize];
            if (!this.GetFileInfo(filePath, ref filesize, ref data, ref err))
            {
                return false;
            }

            DownloadOrCheckNormalFile stru = new DownloadOrCheckNormalFile() { Crc32 = crc32, Len = filesize, FileType = filetype };
            // Succeeds only when the call returns true and the reply's Ret is true; any other
            // outcome replaces err with a fixed message.
            var ret = this.WifiComServer.ProductDownloadFile(stru, out var retstru, 1, 40, 50) && retstru.Ret;
            if (!ret)
            {
                err = "等待固件响应0x2001超时";
            }

            return ret;
        }

        /// <summary>
        /// Streams the file in fixed-size chunks through ProductParametricFileTransfer. On failure,
        /// err changes only if GetFileInfo set it.
        /// </summary>
        public bool GerneralDownloadFile(string file, ref string err)
        {
            var ret = false;
            var filesize = GetFileSize(file);
            var data = new byte[filesize];
            int max_length = 1000;
            // Up to 200,000 bytes uses 1000-byte chunks, up to 500,000 uses 2000, up to 1,000,000
            // uses 4000, and anything larger uses 8000. For example, a 750,000-byte file uses
            // 4000-byte chunks: 187 full chunks plus a final one of 2000 bytes.
            if (filesize <= (200 * 1000))
            {
                max_length = 1000;
            }
            else if (filesize > (200 * 1000) && filesize <= (500 * 1000))
            {
                max_length = 2000;
            }
            else if (filesize > (500 * 1000) && filesize <= (1000 * 1000))
            {
                max_length = 4000;
            }
            else
            {
                max_length = 8000;
            }

            if (!this.GetFileInfo(file, ref filesize, ref data, ref err))
            {
                return false;
            }

            // For example, 4500 bytes in 1000-byte chunks give lengths of 1000 four times and then
            // 500. After i=4, (4+1)*1000 ≥ 4500 returns true. An empty file never enters the loop
            // and returns false.
            for (int i = 0; i * max_length < filesize; i++)
            {
                int length = 0;
                if (filesize - (i * max_length) > max_length)
                {
                    length = max_length;
                }
                else
                {
                    length = (int)(filesize - (i * max_length));
                }

                byte[] buffer = new byte[length];

                Array.Copy(data, i * max_length, buffer, 0, length);
                byte[] np;
                ret = this.WifiComServer.ProductParametricFileTransfer(buffer, out np, 2, 5, 300);
                if (ret)
                {
                    try
                    {
                        // The reply is decoded as ASCII JSON, and only a "ret" that exists and is
                        // not "true" (compared case-insensitively) aborts. A parse error, a reply
                        // that is not an object, a missing "ret" or a null np throws inside this
                        // try and is swallowed, so sending goes on to the next chunk.
                        string str_np = System.Text.Encoding.ASCII.GetString(np, 0, np.Length);
                        Newtonsoft.Json.Linq.JObject jo_rsp = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(str_np);
                        var tmpstr = jo_rsp["ret"].ToString().ToLower();

                        if ("true" != tmpstr)
                        {
                            return false;
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    return false;
                }

                if ((i + 1) * max_length >= filesize)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sends the end request with the same crc32, type and length as the prepare step. The
        /// result is the call's success combined with Ret, and err is left untouched.
        /// </summary>
        public bool GeneralFinishDownload(string file, string fileType, string crc32, ref string err)
        {
            var ret = false;
            var filesize = GetFileSize(file);
            var data = new byte[filesize];
            DownloadOrCheckNormalFile stru = new DownloadOrCheckNormalFile() { Crc32 = crc32, FileType = fileType, Len = filesize };
            ret = this.WifiComServer.ProductEndOrCheckFile(stru, out var retstru, 1, 40, 50) && retstru.Ret;
            return ret;
        }
        /// <summary>
        /// FileInfo.Length throws when the file does not exist, and TransFileToDev catches that and
        /// reports it as err.
        /// </summary>
        public static long GetFileSize(string FilePath)
        {
            System.IO.FileInfo t = new System.IO.FileInfo(FilePath);
            return t.Length;
        }

        /// <summary>
        /// Loads the whole file into data with a single Read and sets size to the array's length.
        /// An empty path and any open or read exception each return false with their own fixed
        /// message. The finally block closes the stream on every path once it has been opened.
        /// </summary>
        private bool GetFileInfo(string path, ref long size, ref byte[] data, ref string errMsg)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    errMsg = "oem config file path is empty!";
                    return false;
                }

                FileStream fs = null;
                try
                {
                    fs = new FileStream(path, FileMode.Open, FileAccess.Read);

                    data = new byte[fs.Length];
                    fs.Read(data, 0, data.Length);
                }
                catch (Exception)
                {
                    errMsg = "Oem config file length is 0.";
                    return false;
                }
                finally
                {
                    fs?.Close();
                }
                size = data.Length;
            }
            catch (Exception ex)
            {
                errMsg = "Get oem config file information ocuurs exception" + "," + ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Nested holder with public fields only: code, an int pub, url0 to url3 and ca. It has no
        /// behavior of its own.
        /// </summary>
        public class ConvertDeviceCenter
        {
            public string code;

            public int pub;

            public string url0;

            public string url1;

            public string url2;

            public string url3;

            public string ca;
        }
    }
}
