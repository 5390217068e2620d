/*
 * Calls native color routines in SetColorDll.dll once: open the color object, turn enhancement on,
 * apply an adjustment, then close it.
 */
using System.Runtime.InteropServices;

namespace MonitorManageUnstall
{
    class Program
    {
        /// <summary>
        /// Cdecl must match the calling convention of the native export, or the stack is left
        /// unbalanced on return.
        /// </summary>
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void EnterColorObject();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ExitColorObject();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetColor_Adjust(uint uColorTemp, uint uColorBlue);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetColor_Enhance(bool bEnhance);

        static void Main(string[] args)
        {
            SetColorDll();
        }

        private static void SetColorDll()
        {
            // The two setting calls are made only between Enter and Exit.
            EnterColorObject();

            SetColor_Enhance(true);
            SetColor_Adjust(127, 0);

            ExitColorObject();
        }
    }
}
