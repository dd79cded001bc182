/*
 * Drives the client's windows through the shared ClientFixture. UI work runs on the client's own
 * UI thread through fx.Ui, private controls are reached by reflection with Field, and gRPC calls
 * go to the client's server over fx.Channel. Clicks that open a modal window are posted with
 * BeginInvoke so the test thread stays free, and the window is then found by polling the open
 * forms with Until. Every test in the collection shares one main window and one notification list.
 */
using System.Net;
using System.Net.Sockets;
using bridaRex.AntiRansomware.Agent.Configuration.Network;
using bridaRex.AntiRansomware.Agent.Protos;
using bridaRex.Antiransomware.AgentClient;
using static ClientTests.ClientFixture;

namespace ClientTests
{
    [Collection("client")]
    public class ClientWindowsTests
    {
        private readonly ClientFixture fx;

        public ClientWindowsTests(ClientFixture fixture)
        {
            fx = fixture;
        }

        [Fact]
        public void Start_ShowsTrayMenuAndHiddenWindow_ShowMainWindowOpensIt_ExitAsksFirst()
        {
            // The tray icon is read by reflection, and its menu is read on the UI thread.
            var tray = Field<NotifyIcon>(fx.MainWindow, "ti_TrayIcon");
            var items = fx.Ui(() => tray.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text).ToList());
            Assert.True(fx.Ui(() => tray.Visible));
            Assert.Contains("Show main window", items);
            Assert.Contains("Exit", items);
            // At start-up only the tray icon shows, and the main window stays hidden.
            Assert.False(fx.Ui(() => fx.MainWindow.Visible));

            fx.Ui(() => Field<ToolStripMenuItem>(fx.MainWindow, "nm_ShowWindow").PerformClick());
            Assert.True(fx.Ui(() => fx.MainWindow.Visible));
            fx.Ui(() => fx.MainWindow.Close());

            // The Exit click opens a modal question. An Invoke would not return until that
            // question is answered, so the click is posted instead.
            fx.MainWindow.BeginInvoke(new Action(() => Field<ToolStripMenuItem>(fx.MainWindow, "mn_Exit").PerformClick()));
            Form question = null;
            // The question is found by the form's type name among the visible open forms.
            Assert.True(Until(() => (question = fx.Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm"))) != null));
            // Setting DialogResult closes the modal question with the answer No.
            fx.Ui(() => question.DialogResult = DialogResult.No);
            Assert.True(Until(() => !fx.Ui(() => question.Visible)));
            // Answering No leaves the client running, so the tray icon is still shown.
            Assert.True(fx.Ui(() => tray.Visible));
        }

        [Fact]
        public void SetProgress_ShowsProgressWindowWhileSyncing_AndHidesItWhenCompleted()
        {
            var client = new IntercommunicationRpc.IntercommunicationRpcClient(fx.Channel);
            var progressWindow = Field<ProgressWindow>(fx.MainWindow, "progressWindow");

            // For example, the path "/home/user/report.docx" at progress 40 should give the label
            // "report.docx  %40": the file name, two spaces, then the percent sign before the
            // number.
            client.SetProgress(new SetProgressRequest { FilePath = "/home/user/report.docx", SyncState = SyncStateType.SyncUploading, Progress = 40 });
            Assert.True(Until(() => fx.Ui(() => progressWindow.Visible)));
            Assert.Equal("report.docx  %40", fx.Ui(() => Text(progressWindow, "lbl_File")));

            // A completed state hides the window again, whatever the progress value.
            client.SetProgress(new SetProgressRequest { FilePath = "/home/user/report.docx", SyncState = SyncStateType.SyncCompleted, Progress = 100 });
            Assert.True(Until(() => !fx.Ui(() => progressWindow.Visible)));
        }

        [Fact]
        public void SendNotification_StacksWindowsBottomRight_AndASixthDropsTheOldest()
        {
            var client = new NotificationRpcRpc.NotificationRpcRpcClient(fx.Channel);
            // The list of shown notification windows is a private static field of
            // NotificationManager. Messages reads each window's label on the UI thread.
            var active = (List<NotificationWindow>)typeof(NotificationManager).GetField("activeNotifications", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            List<string> Messages() => fx.Ui(() => active.Select(n => Text(n, "lbl_Message")).ToList());

            client.SendNotification(Request("1", "2"));
            Assert.True(Until(() => Messages().SequenceEqual(new[] { "1", "2" })));
            // The two windows share a left edge, and the second sits wholly above the first, so
            // newer windows stack upward.
            Assert.True(Until(() => fx.Ui(() => active[0].Left == active[1].Left && active[1].Bottom < active[0].Top)));

            // Four more messages make six, so "1" is dropped and five remain, the oldest first.
            client.SendNotification(Request("3", "4", "5", "6"));
            Assert.True(Until(() => Messages().SequenceEqual(new[] { "2", "3", "4", "5", "6" })));
        }

        [Fact]
        public void UnshieldConfirmation_ShowsTheMessage_AndAnswersSuccessOnlyOnYes()
        {
            var client = new ShieldCommunicationRpc.ShieldCommunicationRpcClient(fx.Channel);

            // The answer depends on the user, so the call is started asynchronously and the dialog
            // is clicked while the call waits.
            var call = client.UnshieldConfirmationAsync(new ShieldRequest { Path = "/home/user/report.docx" });
            UnshieldConfirmationWindow dialog = null;
            Assert.True(Until(() => (dialog = fx.OpenForm<UnshieldConfirmationWindow>()) != null));
            Assert.StartsWith("report.docx ", fx.Ui(() => Text(dialog, "lbl_Message")));
            fx.Ui(() => ((Button)dialog.Controls.Find("btn_Yes", true)[0]).PerformClick());
            // Result blocks until the server answers, which happens only after the Yes click.
            Assert.True(call.ResponseAsync.Result.Success);

            call = client.UnshieldConfirmationAsync(new ShieldRequest { Path = "/home/user/report.docx" });
            Assert.True(Until(() => (dialog = fx.OpenForm<UnshieldConfirmationWindow>()) != null));
            // Closing the dialog without Yes must answer false.
            fx.Ui(() => dialog.Close());
            Assert.False(call.ResponseAsync.Result.Success);
        }

        [Fact]
        public void Gear_OpensSettings_WhereAManualProxyToAClosedPortShowsTheFailure()
        {
            // Listening on port 0 gets a free port from the system. Stopping the listener leaves
            // nothing on that port, so a connection to it fails.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            fx.Ui(() => Field<ToolStripMenuItem>(fx.MainWindow, "nm_ShowWindow").PerformClick());
            // The gear click is posted in case it does not return until the settings window
            // closes.
            fx.MainWindow.BeginInvoke(new Action(() => ((Button)fx.MainWindow.Controls.Find("btn_Settings", true)[0]).PerformClick()));
            Frm_SettingsWindow settings = null;
            Assert.True(Until(() => (settings = fx.OpenForm<Frm_SettingsWindow>()) != null));

            fx.Ui(() =>
            {
                // The proxy object shown in the property grid is edited directly, and then the
                // connection test runs against the closed port.
                var proxy = (ProxyManagerConfiguration)((PropertyGrid)settings.Controls.Find("pg_Proxy", true)[0]).SelectedObject;
                proxy.ProxyType = enProxySource.ManualProxySettings;
                proxy.Addresse = $"http://127.0.0.1:{closedPort}";
                ((Button)settings.Controls.Find("btn_TestConnection", true)[0]).PerformClick();
            });
            Assert.StartsWith("The connection could not be established.", fx.Ui(() => Text(settings, "lbl_Result")));

            fx.Ui(() => settings.Close());
            fx.Ui(() => fx.MainWindow.Close());
        }

        /// <summary>
        /// Builds one request holding one Info item per message, in the given order.
        /// </summary>
        private static SetNotificationRequest Request(params string[] messages)
        {
            var request = new SetNotificationRequest();
            request.NotificationItems.AddRange(messages.Select(m => new NotificationItem { Message = m, AlertType = AlertType.Info }));
            return request;
        }
    }
}
