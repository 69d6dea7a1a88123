/*
 * TCP auth contract: implementers also raise the four IAuth events, and each call takes a host
 * name and port and reports a success flag, a result model and a success count.
 */
using System;
using Calrebex.AuthCollection.Event;
using Calrebex.AuthCollection.Model;

namespace Calrebex.AuthCollection.Auth.TCP
{
    public interface IAuthBase : IAuth
    {
        /// <summary>
        /// 开始认证。以(TCP)的形式
        /// </summary>
        /// <param name="hostName">hostName</param>
        /// <param name="port">port</param>
        /// <param name="authInfo">认证信息实体</param>
        /// <param name="retMsg">返回的实体</param>
        /// <param name="successAmount">成功的数量</param>
        bool Auth(string hostName, Int32 port, AuthInfoModel authInfo, out AuthResultModel retMsg, out Int32 successAmount);
        /// <summary>
        /// Takes the same inputs and gives the same outputs as Auth.
        /// </summary>
        bool AuthSecondCheck(string hostName, Int32 port, AuthInfoModel authInfo, out AuthResultModel retMsg, out Int32 successAmount);
    }
}
