/*
 * Serial-port auth contract: implementers also raise the four IAuth events, and each call takes a
 * port name and baud rate and reports a success flag, a result model and a success count.
 */
using System;
using Calrebex.AuthCollection.Event;
using Calrebex.AuthCollection.Model;

namespace Calrebex.AuthCollection.Auth.SerialPort
{
    public interface IAuthBase : IAuth
    {
        /// <summary>
        /// 开始认证。以(串口)的形式
        /// </summary>
        /// <param name="port">例如：COM3</param>
        /// <param name="baudRate">例如：115200</param>
        /// <param name="authInfo">认证信息实体</param>
        /// <param name="retMsg">返回的实体</param>
        /// <param name="successAmount">成功的数量</param>
        bool Auth(string port, Int32 baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out Int32 successAmount);
        /// <summary>
        /// Takes the same inputs and gives the same outputs as Auth.
        /// </summary>
        bool AuthSecondCheck(string port, Int32 baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out Int32 successAmount);
    }
}
