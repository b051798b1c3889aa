/*
 * Reads named connection strings from SAPConfig.xml in the application base directory and caches
 * them in static fields for the life of the process. Each property loads its value on first access
 * and then keeps it. An empty result is not cached, so the file is read again on the next access.
 * A missing file gives "". GetConnect visits every Connect element, and the value from the last
 * one is kept.
 */
using System;
using System.IO;
using System.Xml.Linq;
using SAP.Middleware.Connector;

namespace VALTERO.SAP.MiddleWare
{
    public class SAPConnect
    {
        private static string ConTest219 = string.Empty;
        private static string ConTest210 = string.Empty;
        private static string ConTest220 = string.Empty;
        private static string ConPublish = string.Empty;

        public static string ConnectionStringTest219
        { get { if (string.IsNullOrEmpty(ConTest219)) ConTest219 = GetConnect("Test219"); return ConTest219; } }

        public static string ConnectionStringTest210
        { get { if (string.IsNullOrEmpty(ConTest210)) ConTest210 = GetConnect("Test210"); return ConTest210; } }

        public static string ConnectionStringTest220
        { get { if (string.IsNullOrEmpty(ConTest220)) ConTest220 = GetConnect("Test220"); return ConTest220; } }

        public static string ConnectionStringPublish
        { get { if (string.IsNullOrEmpty(ConPublish)) ConPublish = GetConnect("Publish"); return ConPublish; } }

        /// <summary>
        /// Config取得方式
        /// </summary>
        /// <param name="XNode"></param>
        /// <returns></returns>
        private static string GetConnect(string XNode)
        {
            string Conn = string.Empty;
            string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SAPConfig.xml");
            if (File.Exists(configPath))
            {
                var document = XDocument.Load(configPath);
                var nodes = document.Descendants("Connect");
                foreach (var item in nodes)
                {
                    // When Debug is "true" in any letter case, that element's Publish value is
                    // used whatever node was requested.
                    string mbDebug = item.Element("Debug").Value;
                    if (!string.IsNullOrEmpty(mbDebug) && mbDebug.ToUpper() == "TRUE")
                        Conn = item.Element("Publish").Value;
                    else
                        Conn = item.Element(XNode).Value;
                }
            }
            return Conn;
        }
    }
}
