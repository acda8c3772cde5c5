/*
 * A three-part integer version that is parsed from "Major[.Minor[.Build]]", printed as
 * "Major.Minor.Build" and compared part by part with operators. Parts that are left out default to
 * 0, so "1" becomes 1.0.0 and prints as "1.0.0". The reader and writer extensions carry it as a
 * UTF-8 string built with ToString and parsed with the string constructor.
 */
using System;

namespace RaldeNor.Model.CustomTypes 
{
    public class Version
    {
        // Public interface /////////////////////
        public int Major { get; }

        public int Minor { get; }

        public int Build { get; }

        // Constructors /////////////////////////
        public Version() : this(0,0,0) {}

        public Version( int major, int minor ) : this( major, minor, 0 ) {}

        public Version( int major, int minor, int build )
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        public Version( string versionString )
        {
            var major = 0;
            var minor = 0;
            var build = 0;
            var parts = versionString.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            var count = parts.Length;
            if(count < 1 || count > 3)
            {
                throw new ArgumentException($"Could not parse version <Major>.[Minor].[Build] from string input '{versionString}'");
            }
            if(!int.TryParse(parts[0], out major))
            {
                throw new ArgumentException($"Could not parse integer major version in pattern <Major>.[Minor].[Build] from string input '{versionString}'");
            }
            if(parts.Length >= 2 && !int.TryParse(parts[1], out minor))
            {
                throw new ArgumentException($"Could not parse integer minor version in pattern <Major>.[Minor].[Build] from string input '{versionString}'");
            }
            if(parts.Length == 3 && !int.TryParse(parts[2], out build))
            {
                throw new ArgumentException($"Could not parse integer build version in pattern <Major>.[Minor].[Build] from string input '{versionString}'");
            }

            Major = major;
            Minor = minor;
            Build = build;
        }

        // Operators ////////////////////////////
        public override string ToString() 
            => $"{Major}.{Minor}.{Build}";

        /// <summary>
        /// Compares Major, then Minor, then Build, the first difference deciding. For example,
        /// 2.0.0 &gt; 1.9.9 is true. There is no == overload, so == on two Version objects compares
        /// references, not values.
        /// </summary>
        public static bool operator >( Version self, Version other )
        {
            if (self.Major > other.Major) return true;
            if (self.Major == other.Major && self.Minor > other.Minor) return true;
            if (self.Major == other.Major && self.Minor == other.Minor && self.Build > other.Build) return true;
            return false;
        }

        public static bool operator <( Version self, Version other )
        {
            if (self.Major < other.Major) return true;
            if (self.Major == other.Major && self.Minor < other.Minor) return true;
            if (self.Major == other.Major && self.Minor == other.Minor && self.Build < other.Build) return true;
            return false;
        }

        /// <summary>
        /// The first three checks repeat operator &gt;. The last adds the case where every part is
        /// at least as large, which covers equal versions: 1.2.3 &gt;= 1.2.3 is true.
        /// </summary>
        public static bool operator >=( Version self, Version other )
        {
            if (self.Major > other.Major) return true;
            if (self.Major == other.Major && self.Minor > other.Minor) return true;
            if (self.Major == other.Major && self.Minor == other.Minor && self.Build > other.Build) return true;
            if (self.Major >= other.Major && self.Minor >= other.Minor && self.Build >= other.Build) return true;
            return false;
        }

        /// <summary>
        /// The string is parsed with the string constructor, so a malformed right-hand side throws
        /// ArgumentException.
        /// </summary>
        public static bool operator >=( Version self, string otherStr )
        {
            var other = new Version(otherStr);
            return self >= other;
        }

        /// <summary>
        /// Defined as not greater, so equal versions give true. For example, 1.2.3 &lt;= 1.2.3 and
        /// 1.2.3 &lt;= 1.3.0 are both true.
        /// </summary>
        public static bool operator <=( Version self, Version other )
        {
            return !(self > other);
        }

        public static bool operator <=( Version self, string otherStr )
        {
            return self <= new Version(otherStr);
        }

        /// <summary>
        /// Only Major and Minor are used, so 1.4.7 gives "_1_4", and versions differing only in
        /// Build give the same suffix.
        /// </summary>
        public string AsSignalRMethodSuffix() => $"_{Major}_{Minor}";
    }
}
