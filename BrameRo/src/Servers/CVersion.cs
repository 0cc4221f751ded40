/*
 * Represents a five-part version number written as major.minor.release.checkers(build). It parses
 * the number from that text, formats it back in the same form, and orders two versions by
 * comparing their parts from major down to build, where the first differing part decides.
 */
namespace BrameRo.Servers
{
    public class CVersion
    {
        public int m_major;
        public int m_minor;
        public int m_release;
        public int m_checkers;
        public int m_build;

        public static bool operator >(CVersion Old, CVersion New)
        {
            if (Old.m_major != New.m_major)
                return Old.m_major > New.m_major;
            else if (Old.m_minor != New.m_minor)
                return Old.m_minor > New.m_minor;
            else if (Old.m_release != New.m_release)
                return Old.m_release > New.m_release;
            else if (Old.m_checkers != New.m_checkers)
                return Old.m_checkers > New.m_checkers;
            else if (Old.m_build > New.m_build)
                return true;
            else
                return false;
        }

        public static bool operator <(CVersion Old, CVersion New)
        {
            // Mirrors the > operator, so equal versions are neither less nor greater; since == is
            // not overloaded, it still compares references.
            if (Old.m_major != New.m_major)
                return Old.m_major < New.m_major;
            else if (Old.m_minor != New.m_minor)
                return Old.m_minor < New.m_minor;
            else if (Old.m_release != New.m_release)
                return Old.m_release < New.m_release;
            else if (Old.m_checkers != New.m_checkers)
                return Old.m_checkers < New.m_checkers;
            else if (Old.m_build < New.m_build)
                return true;
            else
                return false;
        }
        
        public CVersion(int Major, int Minor, int Release, int Checkers, int Build)
        {
            m_major = Major;
            m_minor = Minor;
            m_release = Release;
            m_checkers = Checkers;
            m_build = Build;
        }

        public CVersion(string Value)
        {
            byte nPart = 0;
            string sMajor = "", sMinor = "", sRelease = "", sCheckers = "", sBuild = "";
            for (int i = 0; i < Value.Length; i++)
            {
                if (Value[i] == '.' || Value[i] == '(' || Value[i] == ')')
                {
                    nPart++;
                    continue;
                }
                else
                {
                    switch (nPart)
                    {
                        case 0:
                            {
                                sMajor += Value[i];
                                break;
                            }
                        case 1:
                            {
                                sMinor += Value[i];
                                break;
                            }
                        case 2:
                            {
                                sRelease += Value[i];
                                break;
                            }
                        case 3:
                            {
                                sCheckers += Value[i];
                                break;
                            }
                        case 4:
                            {
                                sBuild += Value[i];
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            }
            // A missing or empty part, as in "1.2.3" or "1..2.3(4)", leaves an empty string.
            // int.Parse then throws FormatException, as it does for any part that is not an
            // integer.
            m_major = int.Parse(sMajor);
            m_minor = int.Parse(sMinor);
            m_release = int.Parse(sRelease);
            m_checkers = int.Parse(sCheckers);
            m_build = int.Parse(sBuild);
        }

        public override string ToString()
        {
            // Produces the same layout the string constructor parses, so the two round-trip.
            return (m_major.ToString() + "." + m_minor.ToString() + "." + m_release.ToString() + "." + m_checkers.ToString() + "(" + m_build.ToString() + ")");
        }
    }
}
