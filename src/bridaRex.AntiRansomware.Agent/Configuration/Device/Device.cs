/*
 * Identifies a device by a single settable GUID.
 */
using System;

namespace bridaRex.AntiRansomware.Agent.Configuration.Device;
public class Device
{  
    public Guid UniqueIdentifier { get;  set; }
}
