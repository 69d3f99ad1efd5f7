/*
 * Single-valued type for results that carry no data: every Unit equals every other Unit, each
 * hashes to 0, and both operators follow Equals.
 */
namespace HiMediator;

public readonly struct Unit : IEquatable<Unit>
{
    public static readonly Unit Value = new();

    public override string ToString() => "Unit { }";

    public static bool operator !=(Unit left, Unit right) => !left.Equals(right);
    public static bool operator ==(Unit left, Unit right) => left.Equals(right);

    public override int GetHashCode() => 0;
    public override bool Equals(object? obj) => obj is Unit other && Equals(other);

    public bool Equals(Unit other) => true;
}
