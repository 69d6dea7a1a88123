/*
 * Holds the public, mutable state for one authorization run. This includes order, run and channel
 * numbers, the cloud request, token info, retry configuration, multi-firmware MACs and a 4G frame
 * handler. ReportModel, cloudAuthReq, m_tokenInfo, ExternInfo and Linux4GHandler start null until
 * a caller sets them.
 */
using System.Collections.Generic;
using Calrebex.AuthCollection.Event;
using Calrebex.Model;
using ElleLin;

namespace Calrebex.AuthCollection.Model
{
    public class AuthInfoModel
    {
        public string orderCode = "";

        public AuthReportModel ReportModel { get; set; }

        public bool standardPlateMaking = false;

        public int runId = 0;

        public CloudAuthReqModel cloudAuthReq;

        public int channel = 0;

        public bool isReadRFFlag = false;

        /// <summary>
        /// The path is relative, so it resolves against the current working directory.
        /// </summary>
        public string json2binPath = System.IO.Path.Combine("ExternalTools", "tlsr82xx", "json2bin.exe");

        /// <summary>
        /// Each instance gets its own config copy with the per-radio retry values.
        /// </summary>
        public AuthConfigModel authConfig = new AuthConfigModel();

        public bool isMultiFirmwareFlag = false;

        public MultiFirmwareRspModel multiFirmwareRsp = new MultiFirmwareRspModel();

        public int resetDelay = 0;

        public GetTokenInfoRspParas m_tokenInfo;

        public int EnterTestDelayFirstCheck = 0;

        public bool IsReplacementMode = false;

        public string LocalHostName = "";

        public List<object> ExternInfo;

        public bool LaminatedBoardsEnable = false;

        public Event.Fun<Linux4GEventArgs, BasicFrame> Linux4GHandler;
    }
}
