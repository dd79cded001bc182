/*
 * Two fixed extension lists, lower case and with the leading dot: a general list of binaries,
 * scripts, shell files and zip archives, and a wider executable list covering Windows, Apple, Java
 * and Python packages. The lists overlap.
 */
using System.Collections.Generic;

namespace bridaRex.AntiRansomware.Agent.Detection.Monitoring
{
    public static class DefaultFileExtensions
    {

        /// <summary>
        /// Getter-only, but the list itself is mutable and shared across the process.
        /// </summary>
        public static List<string> FileExtensions { get; } = new List<string>()
        {
            ".exe",".dll",
            //scripts
            ".bat", ".cmd", ".ps1", ".js", ".vbs", ".wsf", ".jse", ".ws", 
            //IOT
            ".sh",
            //compressed files
            ".zip",
        };
        
        public static List<string> ExecutableFileExtensions { get; } = new List<string>()
        {
            //Windows
            ".exe", ".msi",".dll",".bat", ".com", ".scr",
            //Apple
            ".dmg", ".pkg",".mach-o",".elf",
            //IOT
            ".sh", 
            ".app",
            //Java
            ".jar", ".war",
            //Python
            ".py"
            
        };
        
    }
}
