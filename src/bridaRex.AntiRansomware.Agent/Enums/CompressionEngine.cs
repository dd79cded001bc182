/*
 * Compression choices: None, Zip, GZip or Brotli, with implicit values zero to three.
 */
namespace bridaRex.AntiRansomware.Agent.Enums;

public enum CompressionEngine
{
    None,
    Zip,
    GZip,
    Brotli
}
