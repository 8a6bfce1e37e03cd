/*
 * Prefixes trace messages with the name of the calling member, which the compiler supplies.
 */
using System.Runtime.CompilerServices;

namespace QRCODE_DAL
{
    class InformationTraceHelper
    {
        public InformationTraceHelper()
        {
        }
        internal static string InfoTrace(string message, [CallerMemberName] string member = "")
        {
            return $"{member} {message}";
        }
    }
}
