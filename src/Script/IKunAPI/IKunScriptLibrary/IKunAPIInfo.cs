/*
 * Carries one command line into the parser, and defines the status object every command returns.
 * Building a status also passes it to IKunAPI.PrintLog.
 */
namespace IKunScriptLibrary
{
    /// <summary>
    /// IKun API输入
    /// </summary>
    public class IKunAPIInfo
    {
        public string api;

        public IKunAPIInfo(string api)
        {
            this.api = api;
        }
    }

    /// <summary>
    /// API返回信息
    /// </summary>
    public class IKunExeStatus
    {
        /// <summary>
        /// The code uses 0 for a logged raw command, 1 for success, 2 for a caught exception and 3
        /// for a malformed or unknown command.
        /// </summary>
        public int status;
        
        public string result;
        
        public string user;
        
        public IKunExeStatus(int status,string result)
        {
            this.status = status;
            this.result = result;
            this.user = "[sys]";
            IKunAPI.PrintLog(this);
        }
        public IKunExeStatus(int status, string result,string user)
        {
            this.status = status;
            this.result = result;
            this.user = user;
            IKunAPI.PrintLog(this);
        }
    }
}
