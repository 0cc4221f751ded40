/*
 * Sends a request to the configured server version file URL and closes the response without
 * reading it. Any failure is passed to Program.ExceptionMessage instead of being thrown.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.IO;

namespace Mobile.ConnectionManager
{
    public class ConnMgr
    {
        public static void EstablishConnection()
        {
            try
            {
                WebRequest oWebRequest = WebRequest.Create(BrameRo.Program.m_config.ServerVersionFile);
                WebResponse oResponse = oWebRequest.GetResponse();
                oResponse.Close();
            }
            catch (Exception oException)
            {
                BrameRo.Program.ExceptionMessage(oException);
            }
        }
    }
}
