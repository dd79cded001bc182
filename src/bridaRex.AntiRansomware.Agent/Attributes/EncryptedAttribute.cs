/*
 * Tags a property with a marker that carries no data; it may be applied more than once to one
 * property and is not inherited by overriding members.
 */
using System;

namespace bridaRex.AntiRansomware.Agent.Attributes;

[AttributeUsage(AttributeTargets.Property,Inherited = false,AllowMultiple = true)]
public sealed class EncryptedAttribute:Attribute
{
    public EncryptedAttribute()
    {
        
    }
}
