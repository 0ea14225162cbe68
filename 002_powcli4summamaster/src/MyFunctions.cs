/*
 * Validates the tool's command-line arguments and formats configuration data as text. ParseArgs
 * puts each recognised option into the slot of the returned array given by its enIndex value. It
 * reports failures only through the shared Program.errorlevel and Program.errorMessage fields, not
 * through exceptions. ValidateIpEp, ValidatePassword and ParseFileName check single option values,
 * and ParseFileName also reports failure through Program.errorlevel, printing its message unless
 * Program.suppressProgressReport is set. MakeConfigDataString turns a rensalix.ConfigData into
 * tab-separated lines grouped under section headers.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace powcli
{
    class MyFunctions
    {
      /// <summary>
      /// Returns true as soon as any argument equals "/q" exactly; the match is case-sensitive, and
      /// an empty array returns false.
      /// </summary>
      internal static bool CheckForSuppressProgressReport(string[] args)
      {
        for (int a = 0; a < args.Length; a++)
        {
            if (args[a] == "/q") { return true; }
        }
        return false;
      }
      internal static string[] ParseArgs(string[] args)
      {
          string[] argsOK = new string[args.Length];

          // Only 0, 1, 3 or 4 arguments pass: two arguments, or more than four, are rejected
          // before any option is examined.
          if (args.Length == 2 || args.Length > 4)
          {
              Program.errorlevel = (int) enErrorLevel.unrecognized_option_combination;
              Program.errorMessage = "Unrecognized option combination";
              return argsOK;
          }

          for (int a = 0; a < args.Length; a++)
          {
              if (args[a].Contains(Convert.ToChar("=")))
              {
                  // Only the text before the first '=' picks the option; the value stays inside
                  // the stored argument for later validation.
                  string[] firstField = args[a].Split(Convert.ToChar("="));

                  switch (firstField[0])
                  {
                      case "/ipep":
                          if (argsOK[(int)enIndex.ipep] == null) { argsOK[(int)enIndex.ipep] = args[a]; }
                          else     { Program.errorlevel = (int) enErrorLevel.unrecognized_option_combination; Program.errorMessage = "Unrecognized option combination"; }
                          break;

                      case "/password":
                          if (argsOK[(int) enIndex.password] == null)     { argsOK[(int) enIndex.password] = args[a]; }
                          else     { Program.errorlevel = (int) enErrorLevel.unrecognized_option_combination; Program.errorMessage = "Unrecognized option combination"; }
                          break;

                      // Both file options share one slot, so giving /getpcg and /savepcg together
                      // counts as a repeated option.
                      case "/getpcg": case "/savepcg":
                          if (argsOK[(int) enIndex.pcgFileName] == null)     { argsOK[(int) enIndex.pcgFileName] = args[a]; }
                          else     { Program.errorlevel = (int) enErrorLevel.unrecognized_option_combination; Program.errorMessage = "Unrecognized option combination"; }
                          break;

                      default:
                          Program.errorlevel = (int) enErrorLevel.unrecognized_option;
                          Program.errorMessage = "Unrecognized option";
                          break;
                  }
              }
              else
              {
                  switch (args[a])
                  {
                      case "/help": case "/?":
                          // Help is accepted only as the sole argument, and its text is printed
                          // right here during parsing.
                          if (args.Length == 1)     { if (argsOK[(int) enIndex.help] == null) { argsOK[(int) enIndex.help] = args[a]; Console.WriteLine(MyHelp.GetHelpText()); } else { Program.errorlevel = (int) enErrorLevel.unrecognized_option_combination; Program.errorMessage = "Unrecognized option combination"; } }
                          else     { Program.errorlevel = (int) enErrorLevel.unrecognized_option_combination; Program.errorMessage = "Unrecognized option combination"; }
                          break;

                      case "/q":
                          // /q is allowed only in a full four-argument call; with fewer arguments
                          // it is an option-combination error.
                          if (args.Length == 4)     { if (argsOK[(int) enIndex.suppressProgressReport] == null) { argsOK[(int) enIndex.suppressProgressReport] = args[a]; } else { Program.errorlevel = (int) enErrorLevel.unrecognized_option_combination; Program.errorMessage = "Unrecognized option combination"; } }
                          else     { Program.errorlevel = (int) enErrorLevel.unrecognized_option_combination; Program.errorMessage = "Unrecognized option combination"; }
                          break;

                      default:
                          Program.errorlevel = (int) enErrorLevel.unrecognized_option;
                          Program.errorMessage = "Unrecognized option";
                          break;
                  }
              }

              // Stops at the first error so its errorlevel and message are not overwritten by
              // later arguments.
              if (Program.errorlevel > 0)     { break; }
          }
          return argsOK;
      }
      internal static bool ValidateIpEp(string ipEp)
      {
          if (ipEp.Contains(Convert.ToChar(":")))
          {
              string[] field = ipEp.Split(Convert.ToChar(":"));

              // Only the text after the first colon is compared; anything after a second colon is
              // ignored.
              if (field[1] == "9000")
              {
                  // Requires exactly four dot-separated runs of one or more digits and nothing
                  // else; the range of each run is checked below.
                  Regex regex = new Regex(@"^\d*\d{1}\.\d*\d{1}\.\d*\d{1}\.\d*\d{1}$");

                  if (field[0].Length > 0 && regex.IsMatch(field[0]))
                  {
                      string[] ipadr = field[0].Split(Convert.ToChar("."));

                      for (int i = 0; i < ipadr.Length; i++)
                      {
                          try
                          {
                              // A digit run too long for Int32 makes Parse throw, and the catch
                              // turns that into false instead of letting it escape.
                              if (Int32.Parse(ipadr[i]) > Byte.MaxValue) { return false; }
                          }
                          catch (Exception) { return false; }
                      }
                      return true;
                  }
              }
          }
          return false;
      }
      /// <summary>
      /// Accepts exactly four characters that parse as a non-negative Int16: "0042" passes, "-123"
      /// fails the sign test, and "12ab" fails in Parse and is caught.
      /// </summary>
      internal static bool ValidatePassword(string password)
      {
          if (password.Length == 4)
          {
            try
            {
              if (Int16.Parse(password) >= 0)   { return true; }
              return false;
            }
            catch (Exception) { return false; }
          }
          else { return false; }
      }
      /// <summary>
      /// Returns the input unchanged when it names a usable .pcg file. Otherwise it returns an
      /// empty string, sets Program.errorlevel and prints the error unless progress reporting is
      /// suppressed.
      /// </summary>
      internal static string ParseFileName(string fileName)
      {
          string shortFileName        = string.Empty;
          int    lastSeparator            = 0;
          string fileDir              = string.Empty;
          string fileNameWithoutDir   = string.Empty;

          if (fileName.Contains(System.IO.Path.DirectorySeparatorChar)) // full path name
          {
              // check existence of directory
              lastSeparator = fileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
              // A separator at index 0, as in a root-level path, leaves fileDir empty, so the
              // directory existence check below is skipped.
              if (lastSeparator > 0)        { fileDir = fileName.Substring(0, lastSeparator); }
              fileNameWithoutDir = fileName.Substring(lastSeparator + 1);

              if (fileNameWithoutDir.Contains(Convert.ToChar(".")))
              {
                  string[] field = fileNameWithoutDir.Split(Convert.ToChar("."));
                  // The name must contain exactly one dot and a PCG extension in any letter case:
                  // "data.Pcg" passes, while "my.data.pcg" splits into three fields and fails.
                  if (field.Length == 2 && field[1].ToUpper() == "PCG")
                  {
                      // check if the directory exists
                      if (fileDir != string.Empty)
                      {
                          // Only the directory has to exist; the file itself is not checked.
                          if (System.IO.Directory.Exists(fileDir))  { shortFileName = fileName; }
                          else
                          {
                              if (!Program.suppressProgressReport) { Console.WriteLine("Error 9: Invalid pcg file path: " + fileDir); }
                              Program.errorlevel = (int) enErrorLevel.invalid_pcgfile_path;
                          }
                      }
                      else      { shortFileName = fileName; }
                  }
                  else
                  {
                      if (!Program.suppressProgressReport) { Console.WriteLine("Error 10: Invalid pcg file name"); }
                      Program.errorlevel = (int)enErrorLevel.invalid_pcgfile_name;
                  }
              }
              else
              {
                  if (!Program.suppressProgressReport) { Console.WriteLine("Error 10: Invalid pcg file name"); }
                  Program.errorlevel = (int)enErrorLevel.invalid_pcgfile_name;
              }
          }
          else // only file name and/or drive
          {
              // check out if drive exists
              if (fileName.Contains(Convert.ToChar(":")))
              {
                  // A colon is accepted only as the second character, as in the drive prefix of
                  // "C:data.pcg", and the name checked is the text after it.
                  if (fileName.Substring(1).StartsWith(":"))
                      fileNameWithoutDir = fileName.Substring(fileName.LastIndexOf(Convert.ToChar(":")) + 1);
                  else
                  {
                      if (!Program.suppressProgressReport) { Console.WriteLine("Error 10: Invalid pcg file name"); }
                      Program.errorlevel = (int)enErrorLevel.invalid_pcgfile_name;
                  }
              }
              else
                  fileNameWithoutDir = fileName;

              if (fileNameWithoutDir.Contains(Convert.ToChar(".")))
              {
                  string[] field = fileNameWithoutDir.Split(Convert.ToChar("."));
                  if (field.Length == 2 && field[1].ToUpper() == "PCG")
                      shortFileName = fileName;
                  else
                  {
                      if (!Program.suppressProgressReport) { Console.WriteLine("Error 10: Invalid pcg file name"); }
                      Program.errorlevel = (int)enErrorLevel.invalid_pcgfile_name;
                  }
              }
              else
              {
                  if (!Program.suppressProgressReport) { Console.WriteLine("Error 10: Invalid pcg file name"); }
                  Program.errorlevel = (int)enErrorLevel.invalid_pcgfile_name;
              }
          }

          return shortFileName;
      }
      /// <summary>
      /// Builds one text block with a header line for each section (Limits, Flags, LongLimits,
      /// ExtAlarmTexts, NodeConfig, ProgTexts) in that fixed order. Each header is followed by
      /// lines of index, tab and value, and the block ends with ConfigDataEnd. For example limits
      /// {5, 7} yields "Limits", "0\t5", "1\t7". AppendLine ends every line with
      /// Environment.NewLine.
      /// </summary>
      internal static string MakeConfigDataString(rensalix.ConfigData configData)
      {
          StringBuilder strb = new StringBuilder();

          strb.AppendLine("Limits");
          for (int a = 0; a < configData.limits.Length; a++)
              strb.AppendLine(a.ToString() + '\t' + configData.limits[a].ToString());

          strb.AppendLine("Flags");
          for (int a = 0; a < configData.flags.Length; a++)
              strb.AppendLine(a.ToString() + '\t' + configData.flags[a].ToString());

          strb.AppendLine("LongLimits");
          for (int a = 0; a < configData.longLimits.Length; a++)
              strb.AppendLine(a.ToString() + '\t' + configData.longLimits[a].ToString());

          strb.AppendLine("ExtAlarmTexts");
          for (int a = 0; a < configData.externalAlarmTexts.Length; a++)
              strb.AppendLine(a.ToString() + '\t' + configData.externalAlarmTexts[a]);

          strb.AppendLine("NodeConfig");
          for (int a = 0; a < configData.nodeConfig.Length; a++)
              strb.AppendLine(a.ToString() + '\t' + configData.nodeConfig[a].ToString());

          strb.AppendLine("ProgTexts");
          for (int a = 0; a < configData.programmableTexts.Length; a++)
              strb.AppendLine(a.ToString() + '\t' + configData.programmableTexts[a]);

          strb.AppendLine("ConfigDataEnd");

          return strb.ToString();
      }
    }
}
