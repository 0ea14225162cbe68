/*
 * Builds the tool's usage message as one string, laid out in sections for the remote endpoint,
 * getting and saving a pcg configuration, miscellaneous switches, the accepted option combinations
 * and the numeric error codes. The codes listed match those that Program.Main1 and clsStartup.Main
 * write to errorlevel or return, so a new code needs an entry here as well.
 */
#region Using directives
    using System.Text;
#endregion

namespace powcli
{
    class MyHelp
    {
        /// <summary>
        /// Appends fixed lines to a StringBuilder and returns the joined text, with every line
        /// ending in Environment.NewLine. Descriptions line up at column 32 if tab stops are 8
        /// columns apart. For example, "/ipep=ipaddress:port" is 20 characters, and two tabs move
        /// to 24 and then 32. "/password=xxxx" is 14 characters and needs three tabs to reach 32.
        /// </summary>
        public static string GetHelpText()
        {
            var helptext = new StringBuilder();
            
            helptext.AppendLine("\t\tPowCom Client Tool Options");
            helptext.AppendLine();            
            
            helptext.AppendLine("\t\t- REMOTE ENDPOINT -");
            helptext.AppendLine("/ipep=ipaddress:port\t\tRemote endpoint to connect remote site into");
            helptext.AppendLine("/password=xxxx\t\t\tPassword (four numbers)");
            helptext.AppendLine();

            helptext.AppendLine("\t\t- GET CONFIGURATION FROM REMOTE SITE -");
            // A description that is too long continues on the next line after four tabs, which
            // lands it at column 32 under the text above.
            helptext.AppendLine("/getpcg=path_file_name.pcg\tGet remote site configuration (out pcg file");
            helptext.AppendLine("\t\t\t\tname with valid path)");
            helptext.AppendLine();

            helptext.AppendLine("\t\t- SAVE CONFIGURATION TO REMOTE SITE -");
            helptext.AppendLine("/savepcg=path_file_name.pcg\tTransmit configuration to remote site (ref pcg");
            helptext.AppendLine("\t\t\t\tfile name with valid path)");
            helptext.AppendLine();
            
            helptext.AppendLine("\t\t- MISCELLANEOUS -");
            helptext.AppendLine("/q\t\t\t\tSuppress progress report to display");
            helptext.AppendLine("/help\t\t\t\tDisplay this usage message (short form: /?)");
            helptext.AppendLine();

            // The combinations follow the order in which Main1 reads the parsed arguments:
            // endpoint first, then password, then the file option, with /q optional.
            helptext.AppendLine("\t\t- VALID OPTION COMBINATIONS -");
            helptext.AppendLine("/ipep=ipaddress:port /password=xxxx /getpcg=path_file_name.pcg");
            helptext.AppendLine("/ipep=ipaddress:port /password=xxxx /savepcg=path_file_name.pcg");
            helptext.AppendLine("/ipep=ipaddress:port /password=xxxx /getpcg=path_file_name.pcg /q");
            helptext.AppendLine("/ipep=ipaddress:port /password=xxxx /savepcg=path_file_name.pcg /q");
            helptext.AppendLine();
            
            // "Error 0" through "Error 9" are 7 characters and need two tabs to reach column 16.
            // "Error 10" and above are 8 characters and already sit at a tab stop, so one tab
            // gives the same column.
            helptext.AppendLine("\t\t- ERROR LEVEL CODES -");
            helptext.AppendLine("Error 0\t\tOperation complete with success");
            helptext.AppendLine("Error 1\t\tConnected controller type is incompatible");
            helptext.AppendLine("Error 2\t\tNo options specified");
            helptext.AppendLine("Error 3\t\tUnrecognized option");
            helptext.AppendLine("Error 4\t\tUnrecognized option combination");
            helptext.AppendLine("Error 5\t\tInvalid remote endpoint");
            helptext.AppendLine("Error 6\t\tCreate and save pcg file failed");
            helptext.AppendLine("Error 7\t\tRemote site config data collect failed");
            helptext.AppendLine("Error 8\t\tConnecting to remote site failed");
            helptext.AppendLine("Error 9\t\tInvalid pcg file path");
            helptext.AppendLine("Error 10\tInvalid pcg file name");
            helptext.AppendLine("Error 11\tCould not create pcg file");
            helptext.AppendLine("Error 12\tCould not connect to remote endpoint");
            helptext.AppendLine("Error 13\tInvalid password");
            helptext.AppendLine("Error 14\tCould not get response from remote site");
            helptext.AppendLine("Error 15\tCould not establish exclusive connection");
            helptext.AppendLine("Error 16\tCollecting remote site info data failed");
            helptext.AppendLine("Error 17\tCould not finish exclusive connection");
            helptext.AppendLine("Error 18\tCollecting config data array failed");
            helptext.AppendLine("Error 19\tInvalid pcg file");
            helptext.AppendLine("Error 20\tTransmit configuration to remote site failed");
            // Code 100 comes from clsStartup.Main when the library file is missing; code 101 comes
            // from the catch blocks in both entry methods.
            helptext.AppendLine("Error 100\tCould not find PowCom library file 'rensalix_4.dll'");
            helptext.AppendLine("Error 101\tUnexpected exception detected");

            return helptext.ToString();
        }
    }
}
