/*
 * Acts as the process entry point. It looks for rensalix_4.dll in the folder of the running
 * assembly and calls Program.Main1 only if that file is there. Otherwise it returns code 100; any
 * exception it catches returns 101.
 */
#region Using directives
    using System;
    using System.IO;              // include Path, File classes
    using System.Reflection;      // include Assembly class
    //
#endregion

namespace powcli
{
    class clsStartup
    {
        private static string appStartupPath;
        private static string myLibName;

        static int Main(string[] args)
        {
            try {
            //
                appStartupPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                myLibName = Path.Combine(appStartupPath, "rensalix_4.dll");
                if (File.Exists(myLibName)) {
                    return Program.Main1(args);
                }
                Console.WriteLine($"Error 100: Could not find PowCom library file 'rensalix_4.dll'!");
                return 100;  // could not find rensalix_4.dll
            //
            }
            catch (Exception ex) {
                Console.WriteLine($"Error 101: Unexpected exception detected!");
                Console.WriteLine($"Exception: {ex.Message}");
                //
                return 101;  // unexpected exception
            }
        }
    }
}
