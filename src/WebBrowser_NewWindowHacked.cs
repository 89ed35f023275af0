using System.Windows.Forms;

namespace RenviRia.SharpWebBrowser
{
    /// <summary>
    /// WebBrowserControllerが作るブラウザ。
    /// </summary>
    public class WebBrowser_NewWindowHacked : WebBrowser
    {
        /// <summary>WebBrowserController.wblistのキー</summary>
        public int control_id;
    }
}
