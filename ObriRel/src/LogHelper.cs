/*
 * Writes info and error messages through two log4net loggers, joining the shared AppName into each
 * one; ErrorLog picks its format by whether a message, an exception or both are given.
 */
using System;

namespace ObriRel
{
    /// <summary>
    /// 日志操作帮助类
    /// </summary>
    public class LogHelper
    {
        /// <summary>
        /// Read at every call, so a value set once applies to all later messages.
        /// </summary>
        public static string AppName = "";

        //此logger名称，在配置文件中需要存在，且与之一致。
        public static readonly log4net.ILog loginfo = log4net.LogManager.GetLogger("loginfo");
        public static readonly log4net.ILog logerror = log4net.LogManager.GetLogger("logerror");

        /// <summary>
        /// 写入info级别日志
        /// </summary>
        /// <param name="info"></param>
        public static void WriteLog(string info)
        {
            // AppName becomes part of the format string, so it must not contain unescaped braces;
            // info goes in through {0}.
            loginfo.InfoFormat("【附加信息】：" + AppName + "-{0}<br>", info);
        }

        /// <summary>
        /// 输出error级别日志
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ex"></param>
        public static void ErrorLog(string info, Exception ex)
        {
            // When info is empty and ex is null, no branch matches and nothing is logged.
            if (!String.IsNullOrEmpty(info) && ex == null)
            {
                logerror.ErrorFormat("【附加信息】 : " + AppName + "-{0}<br>", info);
                return;
            }

            if (!String.IsNullOrEmpty(info) && ex != null)
            {
                logerror.ErrorFormat("【附加信息】 : " + AppName + "-{0}<br>{1}", info, ex.ToString());
                return;
            }

            if (String.IsNullOrEmpty(info) && ex != null)
            {
                // Uses Error rather than ErrorFormat, so this message has no "附加信息" prefix and no
                // "<br>".
                logerror.Error(AppName + "-" + ex.ToString());
            }
        }
    }
}
