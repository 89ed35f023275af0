/*
 * Creates WebBrowser controls for a main form, keeps each live one in a table keyed by a rising
 * id, and reflects the selected tab's browser in the form's title, URL box, status label and
 * progress bar. RegisterMainForm must run before any browser raises events, because every handler
 * reads the attached UI parts and the localized no-title text. Each browser is torn down the same
 * way: its Navigated handler is swapped for one that disposes it, then it is sent to about:blank,
 * so disposal happens only once that navigation completes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace RenviRia.SharpWebBrowser
{
    /// <summary>
    /// ブラウザのデータ本体となるプラグイン(なのか?)。
    /// CreateControl()でブラウザのインスタンスを作る。
    /// RemoveControlで解放。
    /// </summary>
    public class WebBrowserController
    {
        const string strName = "SharpWebBrowser";
        /// <summary>ブラウザカウント用変数。破棄では減らさないので要注意</summary>
        int wbcount;
        /// <summary>多言語テキスト</summary>
        ILangMgr lang;
        /// <summary>strName.lang</summary>
        string strNoTitlePage;

        /// <summary>
        /// Holds only browsers not yet removed, keyed by control_id; Dispose scans ids 0 to
        /// wbcount-1 and skips those missing here.
        /// </summary>
        System.Collections.Generic.Dictionary<int, WebBrowser_NewWindowHacked> wblist = new System.Collections.Generic.Dictionary<int, WebBrowser_NewWindowHacked>();

		/// <summary>
		/// These five stay null until RegisterMainForm sets them.
		/// </summary>
		private Form mf;
		private ToolStripSpringTextBox tbURL;
		private TabControl tabControl1;
		private ToolStripStatusLabel statusLabel;
		private ToolStripProgressBar toolStripProgressBar1;
			
        public WebBrowserController()
        {
            // The parameterless constructor always throws, so instances can only be made with a
            // language manager.
            throw new ArgumentNullException();
        }
        public WebBrowserController(ILangMgr language)
        {
            lang = language;
        }
        /// <summary>
        /// ブラウザインスタンス作成。破棄はRemoveControl
        /// </summary>
        /// <returns>WebBrowser_NewWindowHacked</returns>
        public WebBrowser_NewWindowHacked CreateControl()
        {
            if (File.Exists(Path.Combine(Application.StartupPath, "WebBrowserControler.dll")))
            {
                File.Delete(Path.Combine(Application.StartupPath, "WebBrowserControler.dll"));
            }
            WebBrowser_NewWindowHacked wb = new WebBrowser_NewWindowHacked();

            // Ids come from a counter that only grows, so an id is never handed out twice, even
            // after RemoveControl.
            wb.control_id = wbcount;
            wblist.Add(wbcount, wb);
            wbcount++; // カウンタは現状一方向のみ

            wb.Dock = DockStyle.Fill;
            wb.DocumentTitleChanged += new System.EventHandler(this.webBrowser_DocumentTitleChanged);
            wb.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(webBrowser_Navigated);
            wb.StatusTextChanged += new System.EventHandler(this.webBrowser_StatusTextChanged);
            wb.ProgressChanged += new System.Windows.Forms.WebBrowserProgressChangedEventHandler(webBrowser_ProgressChanged);

            return wb;
        }
        /// <summary>
        /// ブラウザインスタンス破棄
        /// </summary>
        /// <param name="wb"></param>
        public void RemoveControl(WebBrowser_NewWindowHacked wb)
        {
            // Removing the entry first keeps Dispose from sending this browser to about:blank a
            // second time.
            wblist.Remove(wb.control_id);
            wb.Navigated -= webBrowser_Navigated;
            // Disposal waits for Navigated, so the control is released only after about:blank has
            // finished loading.
            wb.Navigated += this.wb_disposing;
            wb.Navigate("about:blank");

        }
        /// <summary>
        /// ブラウザの破棄
        /// </summary>
        /// <param name="sender">about:blankを読み込んだWebBrowser</param>
        /// <param name="e">WebBrowserNavigatedEventArgs</param>
        private void wb_disposing(object sender, WebBrowserNavigatedEventArgs e)
        {
            ((WebBrowser)sender).Dispose();
        }
        /// <summary>
        /// Mainformインスタンスアタッチ
        /// </summary>
        public void RegisterMainForm(
            Form main,
            ToolStripSpringTextBox tb,
            TabControl tc,
            ToolStripStatusLabel st,
            ToolStripProgressBar pg)
        {
            mf = main;
            tbURL = tb;
            tabControl1 = tc;
            statusLabel = st;
            toolStripProgressBar1 = pg;
            // 言語リソース
            strNoTitlePage = lang.Get("strNoTitlePage");
        }

        public void Dispose()
        {
			// Walks every id ever issued, newest first; ids already removed are absent from wblist
			// and are skipped.
			for(int x = wbcount - 1; x >= 0; x--)
			{
				WebBrowser_NewWindowHacked wb;
				if (!wblist.TryGetValue(x, out wb))
				{
					continue;
				}
				wb.Navigated -= webBrowser_Navigated;
				wb.Navigated += this.wb_disposing;
				wb.Navigate("about:blank");
			}
			
			System.Threading.Thread.SpinWait(5000);
        }
        private void webBrowser_DocumentTitleChanged(object sender, EventArgs e)
        {
            WebBrowser_NewWindowHacked wb = (WebBrowser_NewWindowHacked)sender;

            // The tab caption is capped at 30 characters: a 45-character title keeps its first 30
            // plus "...", giving 33, while a 29-character title is shown unchanged.
            if (wb.DocumentTitle == null | wb.DocumentTitle == string.Empty)
            {
                wb.Parent.Text = strNoTitlePage;
            }
            else if (wb.DocumentTitle.Length < 30)
            {
                wb.Parent.Text = wb.DocumentTitle;
            }
            else
            {
                wb.Parent.Text = wb.DocumentTitle.Remove(30) + "...";
            }

            // Only the browser in the selected tab may change the window title and URL box, so
            // loads in background tabs leave them untouched.
            if (tabControl1.SelectedTab.Controls.Contains(wb))
            {
                if (wb.DocumentTitle == null)
                {
                    mf.Text = strName;
                }
                else
                {
                    mf.Text = wb.DocumentTitle + " - " + strName;
                }

                tbURL.Text = wb.Url.ToString();
            }
        }
        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Same selected-tab test as the title handler, so only the visible browser updates the
            // URL box.
            if (tabControl1.SelectedTab.Controls.Contains((WebBrowser_NewWindowHacked)sender))
            {
                tbURL.Text = ((WebBrowser_NewWindowHacked)sender).Url.ToString();
            }
        }
        private void webBrowser_StatusTextChanged(object sender, EventArgs e)
        {
            if (tabControl1.SelectedTab.Controls.Contains((WebBrowser_NewWindowHacked)sender))
            {
                // Copies the status text of each browser in the selected tab in turn, so the last
                // one wins.
                foreach (WebBrowser_NewWindowHacked item in tabControl1.SelectedTab.Controls)
                {
                    statusLabel.Text = item.StatusText;
                }
            }
        }
        private void webBrowser_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
        {
            WebBrowser_NewWindowHacked wb = (WebBrowser_NewWindowHacked)sender;

            // Compares the parent directly; for a browser placed straight in a tab this matches
            // the Contains test used by the other handlers.
            if (tabControl1.SelectedTab == wb.Parent)
            {
                toolStripProgressBar1.Maximum = (int)e.MaximumProgress;
                // -1, 0 and current equal to maximum are all treated as finished: the bar is
                // filled and hidden.
                if (e.CurrentProgress == -1 | e.CurrentProgress == 0 | e.CurrentProgress == e.MaximumProgress)
                {
                    toolStripProgressBar1.Value = toolStripProgressBar1.Maximum;
                    toolStripProgressBar1.Visible = false;
                    return;
                }
                else
                {
                    try
                    {
                        // With a maximum of 100 and current progress 40 the bar shows 40; if the
                        // setter rejects the value as out of range, the maximum is used instead.
                        toolStripProgressBar1.Value = (int)e.CurrentProgress;
                    }
                    catch
                    {
                        toolStripProgressBar1.Value = (int)e.MaximumProgress;
                    }
                    toolStripProgressBar1.Visible = true;
                }
            }
        }
        /// <summary>
        /// The returned array holds, in order, the module name with ".dll" removed, the assembly
        /// version, a fixed string, and the full module file name.
        /// </summary>
        public string[] GetVersion()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            return new string[] { 
                    asm.ManifestModule.Name.Replace(".dll",""),
                    asm.GetName().Version.ToString(),
                    "tortato",
                    asm.ManifestModule.Name
                };
        }
    }
}
