/*
 * Enumerates account kinds, each with a fixed integer code.
 */
using System.Windows.Forms;

namespace BrameRo
{
    public enum ACCOUNT_TYPE
    {
        VIRTUAL = 0,
        REAL = 1,
        BUKA = 2,
        CHGK = 3
    }
}
