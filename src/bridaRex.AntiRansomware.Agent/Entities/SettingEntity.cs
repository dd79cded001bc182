/*
 * Maps one row of the Settings table to an integer Id plus a string Key and Value.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace bridaRex.AntiRansomware.Agent.Entities;

[Table("Settings")]
public class SettingEntity
{
    public int Id { get; set; }
    public string Key { get; set; }
    public string Value { get; set; }
}
