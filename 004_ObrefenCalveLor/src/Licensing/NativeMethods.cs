/*
 * Exposes one native license-checkout call, passing feature name, version and license path as ANSI
 * strings and returning an integer result.
 */
using System.Runtime.InteropServices;

namespace Obrefen.CalveLor.Licensing
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Disabling BestFitMapping stops characters with no ANSI equivalent being swapped for
        /// lookalikes during conversion.
        /// </summary>
        [DllImport(@"lmgr11.dll", EntryPoint = "lt_checkout", CharSet = CharSet.Ansi, BestFitMapping = false)]
        internal static extern int lt_checkout(int policy, [MarshalAs(UnmanagedType.LPStr)] string featureName, [MarshalAs(UnmanagedType.LPStr)] string featureVersion, [MarshalAs(UnmanagedType.LPStr)] string licensePath);
    }
}
