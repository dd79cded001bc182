using bridaRex.AntiRansomware.Agent.Configuration.Communication;
using bridaRex.AntiRansomware.Agent.Devices;
using bridaRex.AntiRansomware.Agent.Infrastructure.Common;
using bridaRex.AntiRansomware.Agent.Infrastructure.Data;
using bridaRex.AntiRansomware.Agent.Protos;
using bridaRex.Antiransomware.AgentClient.RpcServices;
using bridaRex.Antiransomware.AgentClient_windows_;
using Grpc.Core;
using bridaRex.Antiransomware.Infrastructure.Communication;
using bridaRex.Antiransomware.Infrastructure.Transport;
using Microsoft.EntityFrameworkCore;

namespace bridaRex.Antiransomware.AgentClient_windows
{
    /// <summary>
    /// Starts a localhost gRPC endpoint for progress, notifications and unshield confirmations,
    /// prepares the database and the backend link, then runs the main window.
    /// </summary>
    static class Program
    {
        static Serilog.ILogger _logger;
        /// <summary>
        /// Assigned before the database setup and before Application.Run, so RPC handlers can reach
        /// it; a request arriving before this assignment finds it null.
        /// </summary>
        public static MainWindow mainWindow;

        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            ApplicationConfiguration.Initialize();

            _logger = LogManager.Initialize(false).ForContext(typeof(Program));

            AppDomain.CurrentDomain.UnhandledException += LogManager.OnUnhandledException;

             // The server starts before the window exists and listens without credentials, bound
             // only to localhost on the client's port.
             Server server = new Server();
            server.Services.Add(IntercommunicationRpc.BindService(new InterComunicationService()));
            server.Services.Add(NotificationRpcRpc.BindService(new NotificationRpcService()));
            server.Services.Add(ShieldCommunicationRpc.BindService(new UnshieldConfirmationRpcService()));

            server.Ports.Add(new ServerPort("localhost", ProcessPort.Of(ProcessName.AgentClient), ServerCredentials.Insecure));
            server.Start();

            mainWindow = new MainWindow();

            // Init comes before MigrateDatabase, and both before the message loop, so the window's
            // handlers see a migrated database.
            DbManager.Init();
            DbManager.MigrateDatabase();
            // EF Core 3.1 closes connections and begins transactions asynchronously through shims
            // that fail under Mono (its DbConnection has those methods already, with another
            // ValueTask), so the shared context keeps its connection open and saves without a
            // transaction of its own.
            DbManager.Context.Database.OpenConnection();
            DbManager.Context.Database.AutoTransactionsEnabled = false;

            ApiCommunicationService.Init(new ApiCommunicationServiceConfiguration
            {
                ApiUrl = RegistrationService.GetApiUri()
            });

            // Blocks until the tray menu's Exit ends the message loop; the gRPC server then stops.
            Application.Run(mainWindow);
            server.ShutdownAsync().Wait();
        }
    }
}
