namespace bridaRex.AntiRansomware.Agent.Types.Enums
{
    /// <summary>
    /// Decimal units first, each at its power of 1000; the binary units follow from KiB in order.
    /// </summary>
    public enum SizeUnit : short
    {
        Byte,
        KB,
        MB,
        GB,
        TB,
        KiB,
        MiB,
        GiB,
        TiB
    }

    /// <summary>
    /// The names of SizeUnit that count in powers of 1024.
    /// </summary>
    public enum BinarySizeUnit : short
    {
        KiB,
        MiB,
        GiB,
        TiB
    }
}
