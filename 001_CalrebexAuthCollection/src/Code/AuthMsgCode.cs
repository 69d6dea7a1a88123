/*
 * Defines integer message codes as public static readonly fields of one class, so callers can
 * report the outcome of each step as a number instead of as text. Fields are grouped by step,
 * mostly as OK and Fail pairs, and a failure that can happen in more than one way gets extra codes
 * whose underscore suffix names the cause. Nothing here maps a code back to text or checks that
 * values stay distinct, so a new value has to be chosen by hand against the existing ones. Because
 * the fields are readonly rather than const, they are read at run time and cannot be used where C#
 * needs a compile-time constant.
 */
namespace Calrebex.AuthCollection.Code
{
    public class AuthMsgCode
    {
        /// <summary>
        /// An instance carries no state because every field is static, so code reads the codes
        /// through the type name; for example, AuthMsgCode.WriteHidOK yields 20007.
        /// </summary>
        public AuthMsgCode() { }  

        /// <summary>
        /// Static readonly fields are set once during type initialization and cannot be reassigned
        /// afterwards. A case label needs a compile-time constant, so a result has to be compared
        /// against them with == or if/else rather than a constant switch.
        /// </summary>
        public static readonly int EnterTestModeOK = 20000;
        public static readonly int EnterTestModeFail = 20001;

        public static readonly int FingerprintOK = 20002;
        public static readonly int FingerprintFail = 20003;

        /// <summary>
        /// Firmware identity has three separate failure codes: a missing name (20004), a missing
        /// version (20005) and a name that differs (20006). This lets a caller tell the three cases
        /// apart.
        /// </summary>
        public static readonly int FirewareNameNull = 20004;
        public static readonly int FirewareVerNull = 20005;
        public static readonly int FirmwareNameMismatch = 20006;

        public static readonly int WriteHidOK =  20007;
        public static readonly int WriteHidFail = 20008;

        /// <summary>
        /// Country-code values are not ordered OK then Fail: the write failure 20009 comes before
        /// the write success 20011. A null code on write has its own value, 20012, separate from
        /// the plain write failure.
        /// </summary>
        public static readonly int WriteCountryCodeFail = 20009;
        public static readonly int CountryCodeMismatch = 20010;
        public static readonly int WriteCountryCodeOK = 20011;

        public static readonly int WriteCountryCodeFail_CodeNull = 20012;
        public static readonly int ReadCountryCodeFail = 20013;
        public static readonly int ReadCountCodeOK = 20014;

        public static readonly int WriteAuthConfFail = 20015;
        public static readonly int WriteAuzKeyOK = 20016;

        public static readonly int ReadAuthConfFail = 20017;
        public static readonly int ReadConfigOK = 20018;

        public static readonly int ParamFileTransferFail = 20019;
        public static readonly int ParamFileTransferOK = 20020;

        /// <summary>
        /// Each of the start and end commands has two failure codes, one for a false result and one
        /// for a null result, which gives four values from 20021 to 20024.
        /// </summary>
        public static readonly int PackStartCmdFail_RetFalse = 20021;
        public static readonly int PackStartCmdFail_RetNull = 20022;
        public static readonly int PackEndCmdFail_RetFalse = 20023;
        public static readonly int PackEndCmdFail_RetNull = 20024;

        /// <summary>
        /// ConfFileDownloadFail (20025) and DownConfFileFail (20026) are different values despite
        /// their similar names. A comparison against one will not match the other.
        /// </summary>
        public static readonly int ConfFileDownloadFail = 20025;
        public static readonly int DownConfFileFail = 20026;

        public static readonly int DownConfFileOK = 20027;
        public static readonly int ReadConfFileFail = 20028;
        public static readonly int WriteOEMFileOK = 20029;
        public static readonly int WriteConfEndFail = 20030;

        public static readonly int QuerySupportHomeKitFail = 20031;
        public static readonly int GetHomeKitSuccess = 20032;
        public static readonly int GetHomeKitFail = 20033;

        public static readonly int CheckAtokenOK = 20034;
        public static readonly int CheckAtokenFail = 20035;

        public static readonly int WriteHomeKitFail = 20036;
        /// <summary>
        /// The per-field HomeKit check failures here run from 20037 to 20044. The remaining field
        /// checks (salt, verify, product data) sit at 20073 to 20075, not next to these.
        /// </summary>
        public static readonly int HomeKitCheckFail_SN = 20037;
        public static readonly int HomeKitCheckFail_AccessName = 20038;
        public static readonly int HomeKitCheckFail_Manufacture = 20039;
        public static readonly int HomeKitCheckFail_Atoken = 20040;
        public static readonly int HomeKitCheckFail_Auuid  = 20041;
        public static readonly int HomeKitCheckFail_Model = 20042;
        public static readonly int HomeKitCheckFail_SetupCode = 20043;

        public static readonly int HomeKitCheckFail_SetupId = 20044;
        public static readonly int ReadHomeKitFail = 20045;

        public static readonly int RegisterOK = 20046;
        public static readonly int RegisterFail = 20047;

        public static readonly int WriteCertificateFail = 20048;
        public static readonly int WriteCertificateOK = 20049;

        public static readonly int WritePrivateKeyFail = 20050;
        public static readonly int WritePrivateKeyOK = 20051;

        public static readonly int AuthValidatenOK = 20052;
        public static readonly int AuthValidatenFail = 20053;

        public static readonly int ReadRFOK = 20054;
        public static readonly int ReadRFFail = 200055;

        public static readonly int ReadMacMuidOK  = 20056;
        public static readonly int ReadMacMuidFail  = 20057;

        public static readonly int WriteMacOK   = 20058;
        public static readonly int WriteMacFail   = 20059;

        public static readonly int SelectEncryptChipAppFail   = 20060;
        public static readonly int EncryptChipInitFail   = 20061;
        public static readonly int CallCloudEncryptFail   = 20062;

        public static readonly int DownLinkAuthFail   = 20063;

        /// <summary>
        /// Certificate and key writing splits failure by stage: start is 20064, transfer 20065 and
        /// end 20066. A separate general WriteCerKeyFail is 20067.
        /// </summary>
        public static readonly int WriteCerKeyStartFail   = 20064;
        public static readonly int WriteCerKeyTransferFail   = 20065;
        public static readonly int WriteCerKeyEndFail   = 20066;
        public static readonly int WriteCerKeyFail   = 20067;

        /// <summary>
        /// Unlike their neighbours, WritingCer, WritingKey and WritingHomeKit carry no OK or Fail
        /// suffix. A split into success and failure by name alone will not classify them.
        /// </summary>
        public static readonly int WritingCer   = 20068;
        public static readonly int WritingKey   = 20069;

        public static readonly int WriteCerKeyOK   = 20070;

        public static readonly int WritingHomeKit   = 20071;
        public static readonly int WriteHomeKitOK   = 20072;

        public static readonly int HomeKitCheckFail_SetupSalt = 20073;
        public static readonly int HomeKitCheckFail_SetupVerify = 20074;
        public static readonly int HomeKitCheckFail_ProductData = 20075;

        /// <summary>
        /// The success code for reading HomeKit data is 20076, far from its failure counterpart
        /// ReadHomeKitFail at 20045. Pairing by adjacent values would not match them.
        /// </summary>
        public static readonly int ReadHomeKitOK = 20076;
        public static readonly int  CheckHomeKitFail = 20077;
        public static readonly int CheckHomeKitOK = 20078;

        public static readonly int GetKeyOK = 20079;
        public static readonly int GetKeyFail = 20080;

        /// <summary>
        /// A null key on write (20081) is kept apart from the plain write failure (20083). On the
        /// read side, a read failure (20085) is distinct from a compare failure (20086).
        /// </summary>
        public static readonly int WriteJDKeyFail_KeyNull = 20081;
        public static readonly int WriteJDKeyOK = 20082;
        public static readonly int WriteJDKeyFail = 20083;

        public static readonly int ReadJDKeyOK = 20084;

        public static readonly int ReadJDKeyFail = 20085;
        public static readonly int JDKeyCompareFail = 20086;

        public static readonly int FFSSupportReqFail = 20087;

        public static readonly int DownloadCertificate = 20088;
        /// <summary>
        /// GetFfsFail has six null-field variants, 20090 to 20095, one per field, beside the plain
        /// GetFfsFail at 20089.
        /// </summary>
        public static readonly int GetFfsFail = 20089;
        public static readonly int GetFfsFail_KeyNull = 20090;
        public static readonly int GetFfsFail_CrefNull = 20091;
        public static readonly int GetFfsFail_DSNNull = 20092;
        public static readonly int GetFfsFail_AmazonKeyNull = 20093;
        public static readonly int GetFfsFail_FfPidNull = 20094;
        public static readonly int GetFfsFail_PinNull = 20095;

        /// <summary>
        /// The three write stages are start 20096, write 20097 and end 20098, followed by the
        /// overall OK 20099 and Fail 20100. EndWriteFfsFail (20101) is a separate value from
        /// WriteFfs_EndFail (20098).
        /// </summary>
        public static readonly int WriteFfs_StartFail = 20096;
        public static readonly int WriteFfs_WriteFail = 20097;
        public static readonly int WriteFfs_EndFail = 20098;
        public static readonly int WriteFfsOK = 20099;
        public static readonly int WriteFfsFail = 20100;
        public static readonly int EndWriteFfsFail = 20101;
        /// <summary>
        /// The field order for CRC failures differs from the GetFfsFail_ list above, so fields must
        /// be matched by name, not by offset. For example, DSN is 20092, offset 2 from 20090, in
        /// that list, but FfsCrcCheckFail_DSN is 20106, offset 4 from 20102.
        /// </summary>
        public static readonly int FfsCrcCheckFail_Key = 20102;
        public static readonly int FfsCrcCheckFail_Cref = 20103;
        public static readonly int FfsCrcCheckFail_Pid = 20104;
        public static readonly int FfsCrcCheckFail_Pin = 20105;
        public static readonly int FfsCrcCheckFail_DSN = 20106;
        public static readonly int FfsCrcCheckFail_Amazon = 20107;
        /// <summary>
        /// These are the aggregate CRC outcomes that sit after the six per-field failures: 20108
        /// for failure and 20109 for success.
        /// </summary>
        public static readonly int FfsCrcCheckFail = 20108;
        public static readonly int FfsCrcCheckOK = 20109;

        /// <summary>
        /// From here the codes follow a six-digit sequence starting at 200110. A range check
        /// written against 20000 to 20109 will not include them.
        /// </summary>
        public static readonly int CheckFfsInfoOk = 200110;

        public static readonly int GetInductiveOK = 200111;
        public static readonly int GetInductiveFail = 200112;

        public static readonly int WriteInductiveOK = 200113;
        public static readonly int WriteInductiveFail = 200114;

        public static readonly int ReadInductiveOK = 200115;
        /// <summary>
        /// Reading the inductive value has three distinct failures: a mismatch (200116), a generic
        /// failure (200117) and a null value (200118).
        /// </summary>
        public static readonly int ReadInductiveFail_Mismatch = 200116;
        public static readonly int ReadInductiveFail = 200117;
        public static readonly int ReadInductiveFail_ValueNull = 200118;

        public static readonly int GetTelecomOK = 200119;
        public static readonly int GetTelecomFail = 200120;
        public static readonly int WriteTelecomOK = 200121;
        public static readonly int WriteTelecomFail = 200122;

        public static readonly int ProductIdCheckFail = 200123;

        public static readonly int MacCheckFail = 200124;
        public static readonly int MacCheckOK = 200125;
        public static readonly int KeyCheckOK = 200126;
        public static readonly int KeyCheckFail = 200127;

        public static readonly int EncryptChipOK = 200128;
        public static readonly int EncryptChipFail = 200129;

        public static readonly int GetMacOK = 200130;
        public static readonly int GetMacFail = 200131;

        public static readonly int ReadConfFileOK = 200132;

        /// <summary>
        /// Reading a PID has two failure codes: the read itself fails (200136), or a check after
        /// reading fails (200137).
        /// </summary>
        public static readonly int WritePidOK = 200133;
        public static readonly int WritePidFail = 200134;
        public static readonly int ReadPidOK = 200135;
        public static readonly int ReadPidFail = 200136;
        public static readonly int ReadPidFail_CheckFail = 200137;

        /// <summary>
        /// This name differs only in letter case from WriteAuzKeyOK (20016). C# names are
        /// case-sensitive, so these are two fields with different values.
        /// </summary>
        public static readonly int WriteAuzkeyOK = 200138;
        public static readonly int WriteAuzkeyFail = 200139;
        public static readonly int ReadAuzkeyOK = 200140;
        public static readonly int ReadAuzkeyFail = 200141;

        /// <summary>
        /// These firmware key codes are separate from WriteFirmKeyFail/OK and ReadFirmKeyFail/OK at
        /// 200200 to 200203. Code that compares against one set will not match the other.
        /// </summary>
        public static readonly int WriteFirmwareKeyOK = 200142;
        public static readonly int WriteFirmwareKeyFail = 200143;
        public static readonly int GetFirmwareKeyOK = 200144;
        public static readonly int GetFirmwareKeyFail = 200145;

        public static readonly int OEMFileDownloadFail = 200146;

        public static readonly int GetShortLinkFail = 200147;
        public static readonly int GetShortLinkOK = 200148;

        public static readonly int WriteShortLinkFail = 200149;
        public static readonly int WriteShortLinkOK = 200150;
        public static readonly int ReadPublicKeyFail = 200151;
        public static readonly int ReadPublicKeyOK = 200152;

        public static readonly int GetResAssignFail = 200153;
        public static readonly int GetResAssignOK = 200154;
        public static readonly int WriteDACCrtFail = 200155;
        public static readonly int WriteDACCrtOK = 200156;
        public static readonly int WritePAICrtFail = 200157;
        public static readonly int WritePAICrtOK = 200158;

        public static readonly int WriteMatterResFail = 200159;
        public static readonly int WriteMatterResOK = 200160;
        /// <summary>
        /// ResRetNull (200161) and CaRetNull (200162) report a null return, which is kept apart
        /// from the write failure codes just above.
        /// </summary>
        public static readonly int ResRetNull = 200161;
        public static readonly int CaRetNull = 200162;

        public static readonly int WriteResAssignFail = 200164;
        public static readonly int WriteResAssignOK = 200165;
        public static readonly int WriteRegisterCenterFail = 200166;
        public static readonly int WriteRegisterCenterOK = 200167;

        public static readonly int GetPublicMacFail = 200168;
        public static readonly int GetPublicMacOK = 200169;
        public static readonly int CheckPublicMacFail = 200170;

        public static readonly int GetFindMyOK = 200171;
        public static readonly int GetFindMyFail = 200172;

        public static readonly int WriteFindMyOK = 200173;
        public static readonly int WriteFindMyFail = 200174;

        public static readonly int ReadFindMyOK = 200175;
        public static readonly int ReadFindMyFail = 200176;

        public static readonly int CloudCheckFindMyOK = 200177;
        public static readonly int CloudCheckFindMyFail = 200178;

        /// <summary>
        /// Reading the master MAC distinguishes a read failure (200180) from a null return
        /// (200181).
        /// </summary>
        public static readonly int ReadMasterMacOK = 200179;
        public static readonly int ReadMasterMacFail = 200180;
        public static readonly int ReadMasterMacRetNull = 200181;

        public static readonly int HomekitSupportNoMatch_Token  = 200182;
        public static readonly int HomekitSupportNoMatch_Firm = 200183;
        public static readonly int DownHomekitFileFail = 200184;
        public static readonly int WriteHomekitFileOK = 200185;
        public static readonly int WriteHomekitFileFail = 200186;

        /// <summary>
        /// Each file download step has its own failure code: prepare 200187, download 200188, open
        /// failure or null 200189, and end 200190.
        /// </summary>
        public static readonly int PrepareFileDownFail = 200187;
        public static readonly int FileDownFail = 200188;
        public static readonly int FileOpenFailOrNull = 200189;
        public static readonly int EndFileDownFail = 200190;
        public static readonly int OEMDownFailOrIllegal = 200191;
        public static readonly int WriteOEMFileFail = 200192;
        public static readonly int WriteOEMAbnormal = 200193;
        /// <summary>
        /// DownloadingBootPicture (200194) and WritingBootPicture (200196) carry no OK or Fail
        /// suffix, and they are interleaved with the boot picture failure and success codes.
        /// </summary>
        public static readonly int DownloadingBootPicture = 200194;
        public static readonly int DownloadBootPictureFail  = 200195;
        public static readonly int WritingBootPicture = 200196;
        public static readonly int DownloadUrlFail = 200197;
        public static readonly int WriteBootPictureFail = 200198;
        public static readonly int WriteBootPictureOK = 200199;

        public static readonly int WriteFirmKeyFail = 200200;
        public static readonly int WriteFirmKeyOK = 200201;

        public static readonly int ReadFirmKeyFail = 200202;
        public static readonly int ReadFirmKeyOK = 200203;

        public static readonly int FirmKeyMismatch = 200204;
        public static readonly int WriteMasterMacOK = 200205;
        public static readonly int WriteMasterMacFail = 200206;

        /// <summary>
        /// Separate values exist for missing only the IMEI (200207), only the PSK (200208), or both
        /// (200209).
        /// </summary>
        public static readonly int GetIMEIFail = 200207;
        public static readonly int GetPskFail = 200208;
        public static readonly int GetImeiAndPskFail = 200209;
        public static readonly int GetBssOK = 200210;
        public static readonly int GetBssFail = 200211;

        public static readonly int WriteBssOK = 200212;
        public static readonly int WriteBssFail = 200213;

        public static readonly int ReadBssOK = 200214;
        public static readonly int ReadBssFail = 200215;

        public static readonly int GetErrCodeFail = 200216;

        public static readonly int CheckSNReportOK = 200217;
        public static readonly int CheckSNReportFail = 200218;
        public static readonly int CheckIMEIReportOK = 200219;
        public static readonly int CheckIMEIReportFail = 200220;
        public static readonly int ImeiCheckFail = 200221;
        public static readonly int ReadImeiOK = 200222;
        public static readonly int ReadImeiFail = 200223;

        public static readonly int FindMyConfigTips = 200224;
        public static readonly int FindMyConfigFail = 200225;

        /// <summary>
        /// The second FindMy pass keeps a read failure (200228) apart from a read check failure
        /// (200230). The second HomeKit pass below follows the same layout from 200233 to 200237.
        /// </summary>
        public static readonly int WriteFindMySecondFail = 200226;
        public static readonly int WriteFindMySecondOK = 200227;
        public static readonly int ReadFindMySecondFail = 200228;
        public static readonly int ReadFindMySecondOK = 200229;
        public static readonly int ReadFindMySecondCheckFail = 200230;

        public static readonly int HomekitConfigTips = 200231;
        public static readonly int HomekitConfigFail = 200232;

        public static readonly int WriteHomekitSecondFail = 200233;
        public static readonly int WriteHomekitSecondOK = 200234;
        public static readonly int ReadHomekitSecondFail = 200235;
        public static readonly int ReadHomekitSecondOK = 200236;
        public static readonly int ReadHomekitSecondCheckFail = 200237;

        public static readonly int WriteNbConfigOK = 200238;
        public static readonly int WriteNbConfigFail = 200239;
        public static readonly int ReadNbConfigOK = 200240;
        public static readonly int ReadNbConfigCheckFail = 200241;

        public static readonly int GetLocalSignHashOK = 200242;
        public static readonly int GetLocalSignHashFail = 200243;

        public static readonly int GetLocalSignResOK = 200244;
        public static readonly int GetLocalSignResFail = 200245;
        public static readonly int WriteLocalSignResOK = 200246;
        public static readonly int WriteLocalSignResFail = 200247;

        public static readonly int GetLocalSignResultOK = 200248;
        public static readonly int GetLocalSignResultFail = 200249;

        public static readonly int LoginFail = 200250;
        public static readonly int GetTokenInfoFail = 200251;

        /// <summary>
        /// These four names start with a lowercase letter, unlike the rest, so they must be
        /// referenced with exactly this casing.
        /// </summary>
        public static readonly int writeCalibrationFail = 200252;
        public static readonly int writeCalibrationOK = 200253;

        public static readonly int readCalibrationFail = 200254;
        public static readonly int readCalibrationOK = 200255;

        /// <summary>
        /// ReadMacOK/Fail (200260 and 200261) are different from ReadMacMuidOK/Fail (20056 and
        /// 20057) and GetMacOK/Fail (200130 and 200131).
        /// </summary>
        public static readonly int ReadMacOK = 200260;
        public static readonly int ReadMacFail = 200261;
        public static readonly int ReadConfigCheckFail = 200262;
        public static readonly int MultiFirmMacFail = 200263;

        /// <summary>
        /// Fetching the cloud PIN separates a failure (200270) from a null result (200272).
        /// </summary>
        public static readonly int GetCloudPinFail = 200270;
        public static readonly int GetCloudPinOK = 200271;
        public static readonly int GetCloudPinNull = 200272;

        public static readonly int WriteCloudPinFail = 200273;
        public static readonly int WriteCloudPinOK = 200274;

        public static readonly int ReadCloudPinFail = 200275;
        public static readonly int ReadCloudPinOK = 200276;
        public static readonly int WifiHostNoNull = 200277;

        /// <summary>
        /// Empty battery info (200280) has its own code, distinct from the write failure (200281),
        /// the read failure (200283) and the read check failure (200285).
        /// </summary>
        public static readonly int  BatteryInfoEmpty = 200280;
        public static readonly int  WriteBatteryInfoFail = 200281;
        public static readonly int  WriteBatteryInfoOK = 200282;
        public static readonly int  ReadBatteryInfoFail = 200283;
        public static readonly int  ReadBatteryInfoOK = 200284;
        public static readonly int  ReadBatteryCheckFail = 200285;

        public static readonly int  AssignTokenSnFail = 200286;
        public static readonly int GetThreadBleMacFail = 200287;

        /// <summary>
        /// Empty URL and config input is 200292, apart from the read and write failures.
        /// NoSupportChannelWrite (200293) is yet another separate value.
        /// </summary>
        public static readonly int WriteUrlAndConfigFail = 200288;
        public static readonly int WriteUrlAndConfigOk = 200289;
        public static readonly int ReadUrlAndConfigFail = 200290;
        public static readonly int ReadUrlAndConfigOk = 200291;
        public static readonly int UrlAndConfigEmpty = 200292;
        public static readonly int NoSupportChannelWrite = 200293;

        public static readonly int WriteSlaveMacOK = 200294;
        public static readonly int WriteSlaveMacFail = 200295;
        public static readonly int ReadSlaveMacOK = 200296;
        public static readonly int ReadSlaveMacFail = 200297;

        public static readonly int WriteProductionInstructionsFail = 200300;
        public static readonly int WriteProductionInstructionsOK = 200301;
        public static readonly int ReadProductionInstructionsFail = 200302;
        public static readonly int ReadProductionInstructionsOK = 200303;
        public static readonly int CheckProductionInstructionsFail = 200304;
        public static readonly int CheckProductionInstructionsOK = 200305;

        /// <summary>
        /// Three MAC count and source mismatch codes carry a Bt_ prefix, while the consistency
        /// failure 200309 does not.
        /// </summary>
        public static readonly int Bt_CloudStructMacInsufficient = 200306;
        public static readonly int Bt_FirmwareSupportOnlyOneMac = 200307;
        public static readonly int Bt_NoAuthMacInstructMac = 200308;
        public static readonly int AuthMacNotSelfconsistent = 200309;

        public static readonly int IMEIReportOK = 200310;
        public static readonly int IMEIReportFail = 200311;

        public static readonly int GetCertificateFail = 200312;

        public static readonly int AuthInputCheck = 200313;

        /// <summary>
        /// Reading the lot ID separates a read failure (200315) from an empty result (200316).
        /// </summary>
        public static readonly int ReadLotIdOK = 200314;
        public static readonly int ReadLotIdFail = 200315;

        public static readonly int ReadLotIdEmpty = 200316;

        //读卸载令牌chash32失败
        public static readonly int ReadSignaturehashFail = 200317;
        //通过id和product_secret_key获取hash_signature失败
        public static readonly int GetHashSignatureInfoFail = 200318;
        //写uninstall_token_hash32失败
        public static readonly int WriteSignaturehashFail = 200319;

        //写uninstall_token_hash32成功
        public static readonly int WriteBleMeshHashInfoOk = 200320;

        //默认语言写入成功
        public static readonly int WriteDefaultLanguageOk = 200321;
        //默认语言读取成功
        public static readonly int ReadDefaultLanguageOk = 200322;
        //默认语言写入失败
        public static readonly int WriteDefaultLanguageFail = 200323;
        //默认语言读取失败
        public static readonly int ReadDefaultLanguageFail = 200324;
        //默认语言为空
        public static readonly int DefaultLanguageEmpty = 200325;

        //读取扫地机指令签名Hash失败
        public static readonly int ReadSweeperSignHashFail = 200326;
        //写入扫地机指令签名开始失败
        public static readonly int WriteSweeperSignStartFail = 200327;
        //写入扫地机指令签名传输失败
        public static readonly int WriteSweeperSignTransferFail = 200328;
        //写入扫地机指令签名结束失败
        public static readonly int WriteSweeperSignEndFail = 200329;
        //获取扫地机指令签名失败
        public static readonly int GetSweeperSignFail= 200330;



        //提示:fail：获取门锁指令启动图片为空，请检查启动图片子类型，提交信息
        public static readonly int GetDoorLockBootPicFail = 200331;
        //"fail：获取门锁指令文件为空，请检查启动图片子类型，提交信息" 
        public static readonly int GetDoorLockFileFail = 200332;


        /// <summary>
        /// A wrong register-center way (200333) and a null register center (200334) are distinct,
        /// and an empty PID has its own value, 200335.
        /// </summary>
        public static readonly int WrongRegisterCenterWay = 200333;
        public static readonly int RegisterCenterIsNull = 200334;
        public static readonly int PidIsEmpty = 200335;
        public static readonly int NotSupportStandardplatemaking = 200336;

        //云端没有录入能力集，不支持令牌互联互通
        public static readonly int NotSupportTokenHomkit = 200337;
        //读取uuid失败，请检查设备连接、EC 型号是否正确后重试！
        public static readonly int ReadEfuseUuidFail = 200338;
        //僵尸号判断失败!
        public static readonly int PmsJudgeEfuseFail = 200339;
        //phy6225 获取mac失败
        public static readonly int Phy6225GetMacFail = 200340;
        //读取uuid成功，uuid:
        public static readonly int ReadEfuseUuidOK = 200341;
        //> "获取生产信息详情失败"
        public static readonly int GetProductionInfoDetailFail = 200342;
        /// <summary>
        /// This is the counterpart of FirmNotNeedMacCloudHas (200344), covering the opposite
        /// mismatch between what the firmware needs and what is on record.
        /// </summary>
        public static readonly int FirmNeedMacCloudNot = 200343;
        //> "检查到您的固件只需要1个mac，但生产信息中提交了两个mac!"
        public static readonly int FirmNotNeedMacCloudHas = 200344;
        //>"开始进行3一体授权"
        public static readonly int OpenSdkFeatureStart = 200345;
        //> "开始僵尸号检测"
        public static readonly int PmsJudgeEfuseStart = 200346;
        //>"支持跳过僵尸号检测，即使授权失败也不影响后续的授权"
        public static readonly int SkipPmsJudgeEfuse = 200347;
        //>"云端没有录入能力集，不支持new令牌与open-sdk互联互通方案"
        public static readonly int NotSupportTokenOpenSdk = 200348;
    }
}
