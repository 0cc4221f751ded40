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
            byte From = 0;
            string Temp1 = "", Temp2 = "", Temp3 = "", Temp4 = "", Temp5 = "";
            for (int i = 0; i < Value.Length; i++)
            {
                if (Value[i] == '.' || Value[i] == '(' || Value[i] == ')')
                {
                    From++;
                    continue;
                }
                else
                {
                    switch (From)
                    {
                        case 0:
                            {
                                Temp1 += Value[i];
                                break;
                            }
                        case 1:
                            {
                                Temp2 += Value[i];
                                break;
                            }
                        case 2:
                            {
                                Temp3 += Value[i];
                                break;
                            }
                        case 3:
                            {
                                Temp4 += Value[i];
                                break;
                            }
                        case 4:
                            {
                                Temp5 += Value[i];
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            }
            m_major = int.Parse(Temp1);
            m_minor = int.Parse(Temp2);
            m_release = int.Parse(Temp3);
            m_checkers = int.Parse(Temp4);
            m_build = int.Parse(Temp5);
        }

        public override string ToString()
        {
            return (m_major.ToString() + "." + m_minor.ToString() + "." + m_release.ToString() + "." + m_checkers.ToString() + "(" + m_build.ToString() + ")");
        }
    }
}
