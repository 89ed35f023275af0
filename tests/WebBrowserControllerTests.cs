/*
 * Builds the same form, address box, tabs, status label and progress bar as the host, and
 * registers them with a controller. Open repeats the host's tab opening. Raise calls WebBrowser's
 * protected On… methods through reflection to fire the events a page load would. Dispose frees the
 * form after each test.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace RenviRia.SharpWebBrowser
{
    /// <summary>
    /// ホストと同じ組み立てでWebBrowserControllerを動かす。
    /// Monoのブラウザはページを読まないので、イベントはWebBrowserのOn…メソッドで起こす。
    /// </summary>
    public class WebBrowserControllerTests : IDisposable
    {
        /// <summary>テスト用の多言語テキスト</summary>
        class LangMgr : ILangMgr
        {
            public string Get(string key)
            {
                // The lowercase "(no title)" differs from the example host's text, so a matching
                // tab text shows it came through this ILangMgr.
                return key == "strNoTitlePage" ? "(no title)" : key;
            }
        }

        Form form = new Form();
        ToolStripSpringTextBox address = new ToolStripSpringTextBox();
        TabControl tabs = new TabControl();
        ToolStripStatusLabel status = new ToolStripStatusLabel();
        ToolStripProgressBar progress = new ToolStripProgressBar();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with a fresh controller
        /// and empty tabs.
        /// </summary>
        WebBrowserController controller = new WebBrowserController(new LangMgr());

        public WebBrowserControllerTests()
        {
            ToolStrip strip = new ToolStrip();
            strip.Items.Add(address);
            StatusStrip statusStrip = new StatusStrip();
            statusStrip.Items.AddRange(new ToolStripItem[] { status, progress });
            form.Controls.AddRange(new Control[] { tabs, strip, statusStrip });
            controller.RegisterMainForm(form, address, tabs, status, progress);
        }

        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>ホストと同じく、ブラウザ1つのタブを開いて選び、移動させる</summary>
        WebBrowser_NewWindowHacked Open()
        {
            WebBrowser_NewWindowHacked wb = controller.CreateControl();
            TabPage page = new TabPage();
            page.Controls.Add(wb);
            tabs.TabPages.Add(page);
            tabs.SelectedTab = page;
            // Only tabs made here are selected before Navigate, matching the host's order.
            wb.Navigate("about:blank");
            return wb;
        }

        static void Raise(WebBrowser wb, string method, EventArgs e)
        {
            // Finds the non-public instance method by name on WebBrowser and calls it with e; a
            // misspelled name makes GetMethod return null and Invoke throw.
            typeof(WebBrowser).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(wb, new object[] { e });
        }

        [Fact]
        public void CreateControlDeletesStaleDllAndNumbersBrowsersWithoutReuse()
        {
            // An empty file with this name in the startup folder must be gone once the first
            // browser is created.
            string stale = Path.Combine(Application.StartupPath, "WebBrowserControler.dll");
            File.WriteAllText(stale, "");
            WebBrowser_NewWindowHacked first = Open();
            Assert.False(File.Exists(stale));
            // The second browser gets id 1 and is removed at once; the third still gets 2, so
            // removed ids are not handed out again.
            controller.RemoveControl(Open());
            WebBrowser_NewWindowHacked third = Open();
            Assert.Equal(0, first.control_id);
            Assert.Equal(2, third.control_id);
            Assert.Equal(DockStyle.Fill, third.Dock);
        }

        [Fact]
        public void TitleOnBackgroundTabSetsOnlyItsTabText()
        {
            WebBrowser_NewWindowHacked background = Open();
            // This second Open selects its own tab, leaving background unselected.
            Open();
            form.Text = "window";
            address.Text = "address";
            Raise(background, "OnDocumentTitleChanged", EventArgs.Empty);
            Assert.Equal("(no title)", background.Parent.Text);
            Assert.Equal("window", form.Text);
            Assert.Equal("address", address.Text);
        }

        [Fact]
        public void NavigatedOnBackgroundTabLeavesAddressBox()
        {
            WebBrowser_NewWindowHacked background = Open();
            // Again the second tab is selected, so background's Navigated must not write the
            // address box.
            Open();
            address.Text = "address";
            Raise(background, "OnNavigated", new WebBrowserNavigatedEventArgs(new Uri("http://localhost/")));
            Assert.Equal("address", address.Text);
        }

        [Fact]
        public void StatusTextOfSelectedTabGoesToStatusLabel()
        {
            WebBrowser_NewWindowHacked wb = Open();
            // "old" is only a starting value; the label must end equal to whatever StatusText the
            // browser reports.
            status.Text = "old";
            Raise(wb, "OnStatusTextChanged", EventArgs.Empty);
            Assert.Equal(wb.StatusText, status.Text);
        }

        [Fact]
        public void ProgressFollowsSelectedTabOnly()
        {
            WebBrowser_NewWindowHacked background = Open();
            WebBrowser_NewWindowHacked selected = Open();

            // 30 of 100 on the selected tab: maximum 100, value 30, bar shown.
            Raise(selected, "OnProgressChanged", new WebBrowserProgressChangedEventArgs(30, 100));
            Assert.Equal(100, progress.Maximum);
            Assert.Equal(30, progress.Value);
            Assert.True(progress.Available);

            // 10 of 50 from the unselected tab changes nothing.
            Raise(background, "OnProgressChanged", new WebBrowserProgressChangedEventArgs(10, 50));
            Assert.Equal(100, progress.Maximum);
            Assert.Equal(30, progress.Value);

            // 150 of 100 is capped at the maximum 100 and the bar stays shown.
            Raise(selected, "OnProgressChanged", new WebBrowserProgressChangedEventArgs(150, 100));
            Assert.Equal(100, progress.Value);
            Assert.True(progress.Available);

            // Done values of -1, 0 and 80 with a maximum of 80 each set the value to 80 and hide
            // the bar; resetting Available and Value every pass makes each case prove itself.
            foreach (long done in new long[] { -1, 0, 80 })
            {
                progress.Available = true;
                progress.Value = 10;
                Raise(selected, "OnProgressChanged", new WebBrowserProgressChangedEventArgs(done, 80));
                Assert.Equal(80, progress.Value);
                Assert.False(progress.Available);
            }
        }

        [Fact]
        public void RemovedBrowserIsDisposedOnNavigatedWithoutTouchingAddressBox()
        {
            WebBrowser_NewWindowHacked wb = Open();
            // Once removed, the browser is disposed on its next Navigated, and the address box is
            // not touched.
            controller.RemoveControl(wb);
            address.Text = "address";
            Raise(wb, "OnNavigated", new WebBrowserNavigatedEventArgs(new Uri("about:blank")));
            Assert.True(wb.IsDisposed);
            Assert.Equal("address", address.Text);
        }

        [Fact]
        public void DisposeSkipsRemovedIdsAndDisposesLiveBrowsersOnNavigated()
        {
            WebBrowser_NewWindowHacked first = Open();
            WebBrowser_NewWindowHacked removed = Open();
            WebBrowser_NewWindowHacked last = Open();
            // Ids 0 and 2 stay live and id 1 is removed before Dispose; both live browsers must be
            // disposed on their next Navigated.
            controller.RemoveControl(removed);
            controller.Dispose();
            Raise(first, "OnNavigated", new WebBrowserNavigatedEventArgs(new Uri("about:blank")));
            Raise(last, "OnNavigated", new WebBrowserNavigatedEventArgs(new Uri("about:blank")));
            Assert.True(first.IsDisposed);
            Assert.True(last.IsDisposed);
        }

        [Fact]
        public void GetVersionReportsThisModule()
        {
            Assembly asm = typeof(WebBrowserController).Assembly;
            // Four strings are expected, the second being this assembly's version.
            Assert.Equal(new string[] { "WebBrowserController", asm.GetName().Version.ToString(), "tortato", "WebBrowserController.dll" }, controller.GetVersion());
        }
    }
}
