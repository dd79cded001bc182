using System.Reflection;
using bridaRex.Antiransomware.AgentClient_windows;
using Grpc.Core;

namespace ClientTests
{
    /// <summary>
    /// Runs the client's own Main once on a UI thread of its own: its gRPC server on 58379, its
    /// database and its main window, as the program starts them.
    /// </summary>
    public class ClientFixture : IDisposable
    {
        private readonly Thread uiThread;

        public MainWindow MainWindow { get; }
        public Channel Channel { get; } = new Channel("localhost", 58379, ChannelCredentials.Insecure);

        public ClientFixture()
        {
            // Mono's HKLM for this run: the hardening writes to it.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "ClientTests-registry-" + Guid.NewGuid()));
            var main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            uiThread = new Thread(() => main.Invoke(null, null)) { IsBackground = true };
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
            Assert.True(Until(() => Program.mainWindow != null && Program.mainWindow.IsHandleCreated));
            MainWindow = Program.mainWindow;
            // Queued behind the window's Shown handler, so the start-up is over when this returns.
            Ui(() => 0);
        }

        /// <summary>
        /// Ends the client's message loop, so no UI thread is left when the test host shuts down.
        /// Mono's loop now and then never returns from its end; the thread is a background one, so
        /// the wait for it is bounded.
        /// </summary>
        public void Dispose()
        {
            Ui(Application.ExitThread);
            uiThread.Join(TimeSpan.FromSeconds(10));
        }

        public T Ui<T>(Func<T> func) => (T)MainWindow.Invoke(func);

        public void Ui(Action action) => MainWindow.Invoke(action);

        /// <summary>
        /// The first open form of type T that is visible, or null.
        /// </summary>
        public T OpenForm<T>() where T : Form
            => Ui(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible));

        public static T Field<T>(object owner, string name)
            => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        public static string Text(Control form, string name) => form.Controls.Find(name, true)[0].Text;

        public static bool Until(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }
    }

    [CollectionDefinition("client")]
    public class ClientCollection : ICollectionFixture<ClientFixture>
    {
    }
}
