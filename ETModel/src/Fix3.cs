/// <summary>
/// A point or vector of fixed-point numbers: x across the battlefield, y up it, z its depth.
/// </summary>
public struct Fix3 : System.IEquatable<Fix3>
{
    public Fix64 x;
    public Fix64 y;
    public Fix64 z;

    public static readonly Fix3 zero = new Fix3();

    public static Fix3 New(Fix64 x, Fix64 y)
    {
        return New(x, y, Fix64.zero);
    }

    public static Fix3 New(Fix64 x, Fix64 y, Fix64 z)
    {
        Fix3 v;
        v.x = x;
        v.y = y;
        v.z = z;
        return v;
    }

    /// <summary>
    /// The length on the battlefield's plane (x and y).
    /// </summary>
    public Fix64 magnitude2 => Fix64.Sqrt(this.x * this.x + this.y * this.y);

    public static Fix3 operator +(Fix3 a, Fix3 b) => New(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Fix3 operator -(Fix3 a, Fix3 b) => New(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Fix3 operator *(Fix3 a, Fix64 b) => New(a.x * b, a.y * b, a.z * b);

    public static bool operator ==(Fix3 a, Fix3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
    public static bool operator !=(Fix3 a, Fix3 b) => !(a == b);

    public bool Equals(Fix3 other) => this == other;
    public override bool Equals(object obj) => obj is Fix3 other && this == other;
    public override int GetHashCode() => System.HashCode.Combine(this.x, this.y, this.z);
    public override string ToString() => $"({this.x}, {this.y}, {this.z})";
}
