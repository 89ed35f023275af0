/*
 * Opens a window with a toolbar, a tab strip and a status bar, and lets WebBrowserController drive
 * them. Every tab page holds one browser from CreateControl as its first control. Main must set
 * the static controller and tabs before Open runs, because Open reads both. Closing a tab passes
 * its browser to RemoveControl before the page goes, and closing the window disposes the
 * controller.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RenviRia.SharpWebBrowser
{
    /// <summary>
    /// プラグインを読み込むプログラムの代わりをする例。
    /// 引数のアドレスごとにタブを開く。
    /// </summary>
    static class Program
    {
        /// <summary>ホストの多言語テキスト。表にないキーはそのまま返す</summary>
        class LangMgr : ILangMgr
        {
            /// <summary>
            /// One key only: Get("strNoTitlePage") gives "(No title)", while any other key, e.g.
            /// "strX", comes back unchanged as "strX".
            /// </summary>
            Dictionary<string, string> table = new Dictionary<string, string>() { { "strNoTitlePage", "(No title)" } };

            public string Get(string key)
            {
                string text;
                return table.TryGetValue(key, out text) ? text : key;
            }
        }

        /// <summary>
        /// Shared by Main and Open; both are assigned in Main before the first Open call.
        /// </summary>
        static WebBrowserController controller;
        static TabControl tabs;

        [STAThread]
        static void Main(string[] args)
        {
            Form form = new Form();
            form.Text = "SharpWebBrowser";
            form.Width = 640;
            ToolStrip strip = new ToolStrip();
            ToolStripButton newTab = new ToolStripButton("New tab");
            ToolStripButton closeTab = new ToolStripButton("Close tab");
            ToolStripSpringTextBox address = new ToolStripSpringTextBox();
            strip.Items.AddRange(new ToolStripItem[] { newTab, closeTab, address });
            tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;
            StatusStrip status = new StatusStrip();
            ToolStripStatusLabel label = new ToolStripStatusLabel();
            ToolStripProgressBar progress = new ToolStripProgressBar();
            status.Items.AddRange(new ToolStripItem[] { label, progress });
            // tabs comes first so its Fill docking takes only the space the toolbar and status bar
            // leave.
            form.Controls.AddRange(new Control[] { tabs, strip, status });

            controller = new WebBrowserController(new LangMgr());
            // The controller gets the form, address box, tabs, label and progress bar it updates;
            // this happens before any tab opens from args.
            controller.RegisterMainForm(form, address, tabs, label, progress);
            // The version strings are joined with single spaces into the status label.
            label.Text = string.Join(" ", controller.GetVersion());

            newTab.Click += delegate { Open(address.Text); };
            closeTab.Click += delegate
            {
                TabPage page = tabs.SelectedTab;
                if (page != null)
                {
                    // Controls[0] is the browser Open added, so the cast holds for pages made by
                    // Open.
                    controller.RemoveControl((WebBrowser_NewWindowHacked)page.Controls[0]);
                    tabs.TabPages.Remove(page);
                }
            };
            address.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                // With no tab open, Enter does nothing; otherwise the address goes to the selected
                // tab's browser.
                if (e.KeyCode == Keys.Enter && tabs.SelectedTab != null)
                {
                    ((WebBrowser)tabs.SelectedTab.Controls[0]).Navigate(address.Text);
                }
            };
            form.FormClosed += delegate { controller.Dispose(); };
            // Each argument gets its own tab; the last one ends up selected.
            foreach (string url in args)
            {
                Open(url);
            }
            Application.Run(form);
        }

        /// <summary>ブラウザ1つのタブを開いて選び、urlへ移動する</summary>
        static void Open(string url)
        {
            // The tab text starts as the url. Selecting the page before Navigate makes this
            // browser the selected one when the load's events arrive.
            WebBrowser_NewWindowHacked wb = controller.CreateControl();
            TabPage page = new TabPage(url);
            page.Controls.Add(wb);
            tabs.TabPages.Add(page);
            tabs.SelectedTab = page;
            wb.Navigate(url);
        }
    }
}
