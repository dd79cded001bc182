namespace bridaRex.Antiransomware.AgentClient_windows
{
    /// <summary>
    /// Application settings that the Windows Forms template generates for its Main.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
