/*
 * Holds an activation code, a directory path, a device name and a boolean status.
 */
namespace bridaRex.AntiRansomware.Agent.Models;

public class AppStatus
{
    public string ActivationCode { get; set; }
    public string DirectoryPath { get; set; }
    public bool Status { get; set; }
    public string DeviceName { get; set; }
}
