/*
 * Converts byte counts into a chosen unit and offers two-decimal string forms. Binary units divide
 * by powers of 1024, and other units divide by powers of 1000.
 */
using bridaRex.AntiRansomware.Agent.Types.Enums;
using System;

namespace bridaRex.AntiRansomware.Agent.Infrastructure.Helpers
{
    public static class SizeFormatter
    {
        private static readonly Type binarySizeUnitType;
        private static readonly int binaryOffset;

        static SizeFormatter()
        {
            binarySizeUnitType = typeof(BinarySizeUnit);

            // This is the index of KiB among the SizeUnit values sorted by value, which shifts
            // binary units so that KiB maps to exponent 1.
            binaryOffset = Array.IndexOf(Enum.GetValues(typeof(SizeUnit)), SizeUnit.KiB);
        }

        public static string ToFormattedSize(this long value, SizeUnit unit)
        {
            return value.ToSize(unit).ToString("F2");
        }

        public static string ToFormattedSize(this double value, SizeUnit unit)
        {
            return value.ToSize(unit).ToString("F2");
        }

        public static double ToSize(this long value, SizeUnit unit)
        {
            var power = GetUnitPower(unit);
            return value / power;
        }

        public static double ToSize(this double value, SizeUnit unit)
        {
            var power = GetUnitPower(unit);
            return value / power;
        }

        private static double GetUnitPower(SizeUnit unit)
        {
            // A unit counts as binary when its name also exists in BinarySizeUnit. For example, if
            // KiB has value and index 5, a MiB of value 6 gives 1024^2, while a decimal unit of
            // value 2 gives 1000^2.
            var isBinarySize = Enum.TryParse(binarySizeUnitType, unit.ToString(), false, out var _);
            return isBinarySize
                ? Math.Pow(1024, (short)unit - binaryOffset + 1)
                : Math.Pow(1000, (short)unit);
        }
    }
}
