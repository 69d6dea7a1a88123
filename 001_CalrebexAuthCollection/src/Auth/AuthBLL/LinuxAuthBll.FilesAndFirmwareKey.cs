/*
 * Pushes three kinds of file to a device over linuxComServer, and writes and reads back a firmware
 * key. The HomeKit data is fetched from a URL, the OEM config comes from a local file that may
 * first be converted from JSON, and the boot picture is fetched by DownLoadBootPicture and then
 * sent by WriteBootPicture. Every file write runs the same three calls in order:
 * PrepairDownloadFile (type tag, MD5, byte length, name), then GerneralDownloadFile (local path),
 * then GeneralFinishDownload. Each stops at the first failure and passes a result code plus
 * description through FunctionHelper.ReturnMessage into retMsg. The firmware key uses command 82
 * with a type/key/value payload, and ReadFirmwareKey compares the value read back with the one
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ElleLin;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Conf;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Model.LinuxAuthModel;
using Calrebex.AuthCollection.Enums;
using Calrebex.Module.ProtocolServer.LinuxCom;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    /// <summary>
    /// linux写信息bll
    /// </summary>
    public partial class LinuxAuthBll
    {
        /// <summary>
        /// 写入HomeKit信息
        /// </summary>
        /// <param name="homekitRsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool WriteHomekitFile(GetHomeKitDataRsp homekitRsp, string sn,out AuthResultModel retMsg)
        {
            // retMsg stays null on success; each failure branch returns whatever ReturnMessage
            // yields after it fills retMsg.
            retMsg = null;

            // Local cache folder for HomeKit files; the downloaded copy inside it is named after
            // the serial number sn.
            var downloadFilePath = Path.Combine(AuthBaseInfo.AppDataPath, "calrebex", "AuthSDK", "ExternalFiles", "Homekit");
            if (!Directory.Exists(downloadFilePath))
                Directory.CreateDirectory(downloadFilePath);


            //获取文件名
            System.Net.HttpWebRequest Myrequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(homekitRsp.result.fileUrl);
            // A separate request is sent only to read the Content-Disposition header, and its body
            // is never read. There is no try block here, so GetResponse throwing (for example a
            // WebException on an error status) escapes the method.
            System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)Myrequest.GetResponse();
            string fileName = response.Headers["Content-Disposition"];
            // With no Content-Disposition header the write fails with the HomeKit write code but
            // the download-failure description.
            if (fileName == null)
            {
                response.Close();
                return FunctionHelper.ReturnMessage(
                    AuthMsgCode.WriteHomekitFileFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.DownHomekitFileFail));
            }
            // Everything after "filename=" is kept as the device-side name, quotes or trailing
            // parameters included; the +9 is the length of "filename=". If the header has no
            // "filename=", IndexOf returns -1 and the Remove keeps only what follows the
            // first 8 characters.
            fileName = fileName.Remove(0, fileName.IndexOf("filename=")+9);
            response.Close();

            //下载文件
            var mfgFileFomat = Path.Combine(downloadFilePath, sn);
            // The server-supplied md5 is passed to the download and later also sent to the device
            // in the prepare step.
            if (!FunctionHelper.DownloadFile(
                    homekitRsp.result.fileUrl, homekitRsp.result.md5, mfgFileFomat))
            {
                // A failed download is reported exactly like a missing header: write code plus
                // download description.
                return FunctionHelper.ReturnMessage(
                    AuthMsgCode.WriteHomekitFileFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.DownHomekitFileFail));
            }

            //文件发送
            if (!PrepairDownloadFile("homekit", homekitRsp.result.md5, (int)new FileInfo(mfgFileFomat).Length, fileName))
            {
                // The prepare step gets the header-derived name as the device-side name, unlike
                // the OEM and boot picture writes, which pass the local path. The size is the file
                // length in bytes cast to int.
                return FunctionHelper.ReturnMessage(
                    AuthMsgCode.WriteHomekitFileFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.PrepareFileDownFail));
            }

            // Transfer and finish only run after a successful prepare. The transfer's own error
            // text becomes the description, and a failed finish gets EndFileDownFail.
            string errMsg;
            if (!GerneralDownloadFile(mfgFileFomat, out errMsg))
            {
                return FunctionHelper.ReturnMessage(
                    AuthMsgCode.WriteHomekitFileFail, out retMsg, errMsg);
            }

            if (!GeneralFinishDownload())
            {
                return FunctionHelper.ReturnMessage(
                    AuthMsgCode.WriteHomekitFileFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.EndFileDownFail));
            }

            return true;
        }

        /// <summary>
        /// 从文件写入oem配置
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="toolPath"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool WriteOemFile(string filePath, string toolPath, out AuthResultModel retMsg)
        {
            retMsg = null;

            try
            {
                // The temporary .bin sits beside the source file and is named by the current time
                // down to milliseconds, e.g. "20240101120000123.bin" style, so repeated calls get
                // distinct names.
                var tempPath = Path.Combine(System.IO.Path.GetDirectoryName(filePath), DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".bin");

                //判断是否是标准json配置
                var isJson = FileHelper.IsStandardJsonString(filePath);
                // A standard JSON config is turned into the binary temp file by the external
                // converter at toolPath; a converter failure returns a download/illegal-file code
                // instead of the write code.
                if (isJson)
                {
                    //转成成临时bin文件
                    if (!FileHelper.ConvertConfigJsonFile(filePath, tempPath, toolPath))
                    {
                        return FunctionHelper.ReturnMessage(
                            AuthMsgCode.OEMFileDownloadFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.OEMDownFailOrIllegal));

                    }
                }
                else 
                {
                    // Any other input is copied byte for byte, overwriting a temp file of the same
                    // name if one exists.
                    System.IO.File.Copy(filePath, tempPath, true);
                }

                // The MD5 and length are taken from the temp file actually sent, not from the
                // original filePath, and the full temp path is given as the name.
                if (!PrepairDownloadFile("oem", FileHelper.MD5EncryptFile(tempPath), (int)new FileInfo(tempPath).Length, tempPath))
                {
                    return FunctionHelper.ReturnMessage(
                        AuthMsgCode.WriteOEMFileFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.PrepareFileDownFail));
                }

                string errMsg;
                if (!GerneralDownloadFile(tempPath, out errMsg))
                {
                    return FunctionHelper.ReturnMessage(
                        AuthMsgCode.WriteOEMFileFail, out retMsg, errMsg);
                }

                if (!GeneralFinishDownload())
                {
                    return FunctionHelper.ReturnMessage(
                        AuthMsgCode.WriteOEMFileFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.EndFileDownFail));
                }

                return true;
            }
            catch (Exception)
            {
                // Any exception in conversion, copy, hashing or transfer ends here; the exception
                // itself is discarded and only WriteOEMAbnormal's description is reported.
                return FunctionHelper.ReturnMessage(
                    AuthMsgCode.WriteOEMFileFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.WriteOEMAbnormal));
            }
        }

        /// <summary>
        /// 下载启动图片
        /// </summary>
        /// <param name="tokenId"></param>
        /// <param name="downloadUrl"></param>
        /// <param name="bootPicturePath"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool DownLoadBootPicture(string tokenId, string downloadUrl,out string bootPicturePath, out AuthResultModel retMsg)
        {
            bootPicturePath = string.Empty;
            retMsg = null;

            // An empty or null URL fails before any folder is created, leaving bootPicturePath
            // empty.
            if (string.IsNullOrEmpty(downloadUrl))
            {
                return FunctionHelper.ReturnMessage(
                    AuthMsgCode.DownloadBootPictureFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.DownloadUrlFail));
            }

            // Each tokenId gets its own subfolder, and the trailing separator keeps the path
            // marked as a directory.
            var downLoadFilePath = Path.Combine(AuthBaseInfo.AppDataPath, "calrebex", "AuthSDK", tokenId) + Path.DirectorySeparatorChar;
            if (!Directory.Exists(downLoadFilePath))
            {
                Directory.CreateDirectory(downLoadFilePath);
            }

            // Only the last segment of the URL path is kept, so a path ending in
            // "/img/logo.png?x=1" gives "logo.png". A relative or malformed URL makes new Uri
            // throw, and nothing here catches it.
            bootPicturePath = Path.Combine(downLoadFilePath, Path.GetFileName(new Uri(downloadUrl).AbsolutePath));

            // The literal "NONE" is passed in the checksum argument. bootPicturePath is already
            // set before this call, so it is filled even when the download fails.
            if (!FunctionHelper.DownloadFile(downloadUrl, "NONE", bootPicturePath))
            {
                return FunctionHelper.ReturnMessage(
                    AuthMsgCode.DownloadBootPictureFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }

            // The path returned here is what WriteBootPicture expects as its input.
            return true;
        }


        /// <summary>
        /// 写入启动图片
        /// </summary>
        /// <param name="bootPicturePath"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool WriteBootPicture(string bootPicturePath, out AuthResultModel retMsg)
        {
            retMsg = null;

            // MD5 and length are computed from the local file; FileInfo.Length throws if the file
            // does not exist, and this method has no try block.
            if (!PrepairDownloadFile("bootpicture", FileHelper.MD5EncryptFile(bootPicturePath), (int)new FileInfo(bootPicturePath).Length, bootPicturePath))
            {
                return FunctionHelper.ReturnMessage(
                    AuthMsgCode.WriteBootPictureFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.PrepareFileDownFail));
            }

            string errMsg;
            // Same transfer-then-finish order as the other file writes, with the transfer's error
            // text passed through unchanged.
            if (!GerneralDownloadFile(bootPicturePath, out errMsg))
            {
                return FunctionHelper.ReturnMessage(
                    AuthMsgCode.WriteBootPictureFail, out retMsg, errMsg);
            }

            if (!GeneralFinishDownload())
            {
                return FunctionHelper.ReturnMessage(
                    AuthMsgCode.WriteBootPictureFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.EndFileDownFail));
            }

            return true;
        }

        /// <summary>
        /// 写firmware
        /// </summary>
        /// <param name="firmwareKey"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool WriteFirmwareKey(string firmwareKey, out AuthResultModel retMsg)
        {
            retMsg = null;

            // The payload is built as an ExpandoObject so SendData receives the fields type, key
            // and value; the read path builds the same shape with an empty value.
            dynamic sendObject = new System.Dynamic.ExpandoObject();
            sendObject.type = SendOperationType.WRITE_ONCE;
            sendObject.key = "firmwareKey";
            sendObject.value = firmwareKey;

            BaseRsp writeFirmwareKeyRsp;
            // Command 82 and the three numeric arguments are identical in WriteFirmwareKey and
            // ReadFirmwareKey.
            if (this.linuxComServer.SendData(82, sendObject, out writeFirmwareKeyRsp, 1, 10, 300))
            {
                // SendData can report success yet hand back no response object, which is treated
                // as its own failure case.
                if (writeFirmwareKeyRsp == null)
                {
                    return FunctionHelper.ReturnMessage(
                    AuthMsgCode.WriteFirmKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                }

                if (!writeFirmwareKeyRsp.Ret)
                {
                    return FunctionHelper.ReturnMessage(
                    AuthMsgCode.WriteFirmKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
                else
                {
                    return true;
                }
            }
            else
            {
                // Any false return from SendData is reported as a timeout, whatever the actual
                // cause.
                return FunctionHelper.ReturnMessage(
                    AuthMsgCode.WriteFirmKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut));
            }
        }

        /// <summary>
        /// 读firmware
        /// </summary>
        /// <param name="writedFirmwareKey"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool ReadFirmwareKey(string writedFirmwareKey, out AuthResultModel retMsg)
        {
            retMsg = null;

            dynamic sendObject = new System.Dynamic.ExpandoObject();
            sendObject.type = SendOperationType.READ_ONCE;
            sendObject.key = "firmwareKey";
            sendObject.value = string.Empty;
            // This instance is replaced by the out argument, so its initial contents are never
            // used.
            GenericConfigRWRsp readFirmwareKeyRsp = new GenericConfigRWRsp();
            if (this.linuxComServer.SendData(82, sendObject, out readFirmwareKeyRsp, 1, 10, 300))
            {
                if (readFirmwareKeyRsp == null)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadFirmKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                }

                if (!readFirmwareKeyRsp.Ret)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadFirmKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }

                // The comparison is ordinal and case-sensitive, and null is not equal to an empty
                // string, so reading back null for an expected "" counts as a mismatch.
                if (writedFirmwareKey != readFirmwareKeyRsp.FirmwareKey)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadFirmKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FirmKeyMismatch));
                }
                else
                {
                    return true;
                }
            }
            else
            {
                // As in WriteFirmwareKey, a false return from SendData is reported as a timeout.
                return FunctionHelper.ReturnMessage(
                    AuthMsgCode.ReadFirmKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut));
            }
        }
    }
}
