/*
 * Supplies SAP .NET Connector destination settings by parsing a semicolon-separated list of
 * KEY=value pairs. The list comes from the constructor argument. When that is empty, it comes from
 * the SapConnect application setting, which is read on every GetParameters call. GetParameters
 * asks GetParamValue for six keys and then adds fixed pool and timeout values. The requested
 * destination name is never used, so every destination gets the same parameters.
 */
using System;
using System.Configuration;
using SAP.Middleware.Connector;

namespace VALTERO.SAP.MiddleWare
{
    public class SAPConfig : IDestinationConfiguration
    {
        #region 构造函数
        public SAPConfig(string strSapConnect)
        {
            SapConnect = strSapConnect;
        }

        public SAPConfig()
        {
            SapConnect = "";
        }
        #endregion

        #region IDestinationConfiguration 成员

        //通过字典变量输入配置参数
        public RfcConfigParameters GetParameters(string destinationName)
        {
            RfcConfigParameters sapparameters = new RfcConfigParameters();
            string[] _arrSapConnect;
            // Example: "ASHOST=host;SYSNR=00;CLIENT=100" splits into three pairs, and USER, PASSWD
            // and LANG are then added as empty strings because GetParamValue returns "" for absent
            // keys.
            if (!string.IsNullOrEmpty(SapConnect))
            {
                _arrSapConnect = SapConnect.Split(';');
            }
            else
            {
                _arrSapConnect = ConfigurationSettings.AppSettings["SapConnect"].Split(';');
            }
            sapparameters.Add(RfcConfigParameters.AppServerHost, GetParamValue(_arrSapConnect, "ASHOST"));
            sapparameters.Add(RfcConfigParameters.SystemNumber, GetParamValue(_arrSapConnect, "SYSNR"));
            sapparameters.Add(RfcConfigParameters.User, GetParamValue(_arrSapConnect, "USER"));
            sapparameters.Add(RfcConfigParameters.Password, GetParamValue(_arrSapConnect, "PASSWD"));
            sapparameters.Add(RfcConfigParameters.Client, GetParamValue(_arrSapConnect, "CLIENT"));
            sapparameters.Add(RfcConfigParameters.Language, GetParamValue(_arrSapConnect, "LANG"));
            sapparameters.Add(RfcConfigParameters.PoolSize, "5");
            sapparameters.Add(RfcConfigParameters.MaxPoolSize, "10");
            sapparameters.Add(RfcConfigParameters.IdleTimeout, "60");

            return sapparameters;
        }

        //分割配置文件
        private string GetParamValue(string[] arrParams, string strParamName)
        {
            string _varParamValue = "";
            foreach (string strObj in arrParams)
            {
                string[] _arrParamKey = strObj.Split('=');
                // Keys match case-insensitively and ignore surrounding blanks, but the value is
                // kept as written, so " LANG = EN" yields " EN"; the break makes the first
                // matching pair win.
                if (_arrParamKey[0].ToUpper().Trim() == strParamName.ToUpper().Trim())
                {
                    _varParamValue = _arrParamKey[1];
                    break;
                }
            }
            return _varParamValue;
        }


        public event RfcDestinationManager.ConfigurationChangeHandler ConfigurationChanged;

        /// <summary>
        /// ConfigurationChanged is declared for the interface but is never raised in this class,
        /// matching this false answer.
        /// </summary>
        public bool ChangeEventsSupported()
        {
            return false;
        }
        #endregion

        #region 变量
       
        private string _varSapConnect;

        /// <summary>
        /// SAP连接参数
        /// </summary>
        private string SapConnect
        {
            get { return _varSapConnect; }
            set { _varSapConnect = value; }
        }
        #endregion
    }

}
