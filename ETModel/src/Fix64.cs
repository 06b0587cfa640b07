/*
 * Fix64 stores a number as a long scaled by 2^32, so arithmetic is integer arithmetic and gives
 * the same bits on every machine. Multiply and divide widen to Int128, so the intermediate product
 * or shifted dividend cannot overflow before it is scaled back. Converting from float rounds to
 * the nearest raw step, and only flt_value and ToString go back through double.
 */
using System;
using System.Globalization;

/// <summary>
/// A fixed-point number, 32 bits of integer and 32 of fraction, so battles compute the same on
/// every machine.
/// </summary>
public struct Fix64 : IEquatable<Fix64>, IComparable<Fix64>
{
    private const int FRACTIONAL_BITS = 32;
    /// <summary>
    /// ONE is 1.0 in raw form, 4294967296; 1.5 is stored as 6442450944.
    /// </summary>
    private const long ONE = 1L << FRACTIONAL_BITS;

    public readonly long raw;

    public static readonly Fix64 zero = new Fix64(0L);
    public static readonly Fix64 one = new Fix64(ONE);
    public static readonly Fix64 hundred = New(100);

    private Fix64(long rawValue)
    {
        this.raw = rawValue;
    }

    public static Fix64 FromRaw(long rawValue) => new Fix64(rawValue);

    /// <summary>
    /// The cast to long comes before the shift, so the full int range fits: New(3).raw is
    /// 12884901888.
    /// </summary>
    public static Fix64 New(int value) => new Fix64((long)value << FRACTIONAL_BITS);

    /// <summary>
    /// Rounds to the nearest raw unit: New(0.5f).raw is 2147483648.
    /// </summary>
    public static Fix64 New(float value) => new Fix64((long)Math.Round(value * (double)ONE));

    /// <summary>
    /// The integer part (rounded down).
    /// </summary>
    public int int_value => (int)(this.raw >> FRACTIONAL_BITS);

    public float flt_value => (float)((double)this.raw / ONE);

    public static implicit operator Fix64(int value) => New(value);

    public static implicit operator Fix64(float value) => New(value);

    public static Fix64 Clamp(Fix64 value, Fix64 min, Fix64 max)
    {
        return value < min ? min : value > max ? max : value;
    }

    /// <summary>
    /// The square root, exact to the last fraction bit (0 for a negative value).
    /// </summary>
    public static Fix64 Sqrt(Fix64 value)
    {
        if (value.raw <= 0)
        {
            return zero;
        }
        // sqrt(raw / 2^32) * 2^32 = sqrt(raw * 2^32): Newton's method on the integer.
        Int128 n = (Int128)value.raw << FRACTIONAL_BITS;
        // Starting from x = n, each Newton step y = (x + n/x)/2 decreases until it no longer does,
        // leaving floor(sqrt(n)). For 4.0, raw is 2^34, n is 2^66 and the result is 2^33, the raw
        // value of 2.0.
        Int128 x = n, y = (x + 1) / 2;
        while (y < x)
        {
            x = y;
            y = (x + n / x) / 2;
        }
        return new Fix64((long)x);
    }

    public static Fix64 operator +(Fix64 a, Fix64 b) => new Fix64(a.raw + b.raw);
    public static Fix64 operator -(Fix64 a, Fix64 b) => new Fix64(a.raw - b.raw);
    public static Fix64 operator -(Fix64 a) => new Fix64(-a.raw);

    public static Fix64 operator *(Fix64 a, Fix64 b)
    {
        // For 1.5 * 2, the product of the raws is 3 * 2^64, and shifting right by 32 gives
        // 12884901888, which is 3.0. Shifting a negative product floors.
        return new Fix64((long)((Int128)a.raw * b.raw >> FRACTIONAL_BITS));
    }

    public static Fix64 operator /(Fix64 a, Fix64 b)
    {
        if (b.raw == 0)
        {
            throw new DivideByZeroException();
        }
        // Pre-shifting the dividend keeps the quotient scaled. For 1 / 4, (2^32 << 32) / 2^34 =
        // 2^30, which is 0.25. Int128 division truncates toward zero.
        return new Fix64((long)(((Int128)a.raw << FRACTIONAL_BITS) / b.raw));
    }

    /// <summary>
    /// Scaling by an int works on raw directly with no shift. It is plain long arithmetic, so it
    /// wraps on overflow, and dividing by int 0 throws DivideByZeroException.
    /// </summary>
    public static Fix64 operator *(Fix64 a, int b) => new Fix64(a.raw * b);
    public static Fix64 operator /(Fix64 a, int b) => new Fix64(a.raw / b);

    public static bool operator ==(Fix64 a, Fix64 b) => a.raw == b.raw;
    public static bool operator !=(Fix64 a, Fix64 b) => a.raw != b.raw;
    public static bool operator >(Fix64 a, Fix64 b) => a.raw > b.raw;
    public static bool operator <(Fix64 a, Fix64 b) => a.raw < b.raw;
    public static bool operator >=(Fix64 a, Fix64 b) => a.raw >= b.raw;
    public static bool operator <=(Fix64 a, Fix64 b) => a.raw <= b.raw;

    public bool Equals(Fix64 other) => this.raw == other.raw;
    public override bool Equals(object obj) => obj is Fix64 other && this.raw == other.raw;
    public override int GetHashCode() => this.raw.GetHashCode();
    public int CompareTo(Fix64 other) => this.raw.CompareTo(other.raw);

    public override string ToString()
    {
        // Prints up to four decimals in invariant culture with trailing zeros dropped, so 1.5
        // prints as 1.5 and 1/3 as 0.3333.
        return ((double)this.raw / ONE).ToString("0.####", CultureInfo.InvariantCulture);
    }
}
