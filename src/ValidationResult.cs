/*
 * An immutable validity flag with optional error content and value equality; ValidResult hands out
 * one shared valid instance.
 */
using System;

namespace Eltador;

public class ValidationResult : IEquatable<ValidationResult>
{
    /// <summary>
    /// ValidResult always returns this same instance, so comparing it by reference or by value both
    /// work.
    /// </summary>
    private static readonly ValidationResult StaticValidResult = new(true, default);

    public static ValidationResult ValidResult => StaticValidResult;

    public object? ErrorContent { get; }

    public bool IsValid { get; }

    public ValidationResult(bool isValid, object? errorContent)
    {
        IsValid = isValid;
        ErrorContent = errorContent;
    }

    /// <summary>
    /// The static object.Equals returns true for two nulls and false for exactly one null, and
    /// otherwise calls the virtual Equals.
    /// </summary>
    public static bool operator ==(ValidationResult? left, ValidationResult? right) => Equals(left, right);

    public static bool operator !=(ValidationResult? left, ValidationResult? right) => !Equals(left, right);

    public override bool Equals(object? obj)
    {
        if (obj is not ValidationResult result)
        {
            return false;
        }

        return Equals(result);
    }

    public bool Equals(ValidationResult? other)
    {
        // Checking references first lets a result equal itself without comparing its contents.
        if (ReferenceEquals(other, this))
        {
            return true;
        }

        if (other is null)
        {
            return false;
        }

        // ErrorContent is compared by value, so two equal strings built separately count as equal.
        return
            IsValid == other.IsValid &&
            Equals(ErrorContent, other.ErrorContent);
    }

    public override int GetHashCode()
    {
        // Null content hashes as int.MinValue, which keeps equal results on equal hashes; for
        // ValidResult this is 1 ^ int.MinValue, which is -2147483647.
        return IsValid.GetHashCode() ^ (ErrorContent ?? int.MinValue).GetHashCode();
    }
}
