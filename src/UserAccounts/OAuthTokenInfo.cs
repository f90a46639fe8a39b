/*
 * Holds an OAuth access token, its refresh token and an absolute expiry, with value equality over
 * all three. The token cache serializes it to JSON. The provider compares instances by value to
 * decide whether the held token has changed.
 */
using System;
using System.Collections.Generic;

namespace Eltador.UserAccounts
{
    [Serializable]
    public readonly struct OAuthTokenInfo : IEquatable<OAuthTokenInfo>
    {
        public DateTimeOffset ExpiresAt { get; }
        public string AccessToken { get; }
        public string RefreshToken { get; }

        public bool Validate()
        {
            // The token counts as valid only while the access token is non-empty and the expiry is
            // strictly in the future; the refresh token plays no part.
            return !string.IsNullOrEmpty(AccessToken) && ExpiresAt > DateTimeOffset.Now;
        }

        public OAuthTokenInfo(DateTimeOffset expiresAt, string accessToken, string refreshToken)
        {
            ExpiresAt = expiresAt;
            AccessToken = accessToken;
            RefreshToken = refreshToken;
        }

        public override bool Equals(object? obj)
        {
            return obj is OAuthTokenInfo info && Equals(info);
        }

        public bool Equals(OAuthTokenInfo other)
        {
            // DateTimeOffset equality compares instants, so the same moment expressed with
            // different offsets counts as equal here.
            return ExpiresAt.Equals(other.ExpiresAt) &&
                   AccessToken == other.AccessToken &&
                   RefreshToken == other.RefreshToken;
        }

        public override int GetHashCode()
        {
            // The multiplications overflow and wrap in the default unchecked context, and the
            // default comparer hashes a null string as zero.
            var hashCode = -1542615345;
            hashCode = hashCode * -1521134295 + ExpiresAt.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AccessToken);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(RefreshToken);
            return hashCode;
        }

        public static bool operator ==(OAuthTokenInfo left, OAuthTokenInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(OAuthTokenInfo left, OAuthTokenInfo right)
        {
            return !(left == right);
        }
    }
}
