/*
 * Static logging helpers over one NLog logger. SaveInfo serializes any object to JSON and writes
 * it at Trace level. Error logs an exception with a formatted message and arguments.
 */
using Newtonsoft.Json;
using NLog;
using System;

namespace Calrebex.Module.ProtocolServer.Log
{
    public class Log
    {
        public static Logger logger = LogManager.GetCurrentClassLogger();

        public static void SaveInfo<T>(T obj)
        {
            logger.Trace(JsonConvert.SerializeObject(obj));
        }

        public static void Error(string message, Exception ex, params object[] args)
        {
            logger.Error(ex, message, args);
        }
    }
}
