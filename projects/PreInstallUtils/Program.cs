/*
 * Command-line entry point that runs one installation step chosen by a single bare switch and
 * reports the outcome through the process exit code, logging failures to a text file in the temp
 * folder. Arguments are parsed into key/value pairs; the key whose value is "true" names the
 * command and the other keys supply its inputs. The two config commands are handled by
 * ConfigUpdateHelper and return early, while every other command first builds an MsSqlServerHelper
 * from server, user and password and is then dispatched in a switch.
 */
using CommandLine.Utility;
using System;
using System.IO;
using System.Linq;

namespace PreInstallUtils
{
    class Program
    {
        static void WriteErrorToFile(Exception ex)
        {
            WriteErrorToFile(string.Empty, ex);
        }

        /// <summary>
        /// Appends one timestamped line with the message and the full exception text; the temp path
        /// ends with a separator, so plain concatenation forms the file path.
        /// </summary>
        static void WriteErrorToFile(string message, Exception ex)
        {
            string str = DateTime.Now.ToString() + ": " + message + ". " + ex.ToString() + "\r\n";
            File.AppendAllText(Path.GetTempPath() + "SpedInstallLog.txt", str, System.Text.Encoding.Default);
        }

        static void Main(string[] args)
        {
            Arguments parsedArgs = null;
            try
            {
                parsedArgs = new Arguments(args);
                // A switch given without a value is stored as "true", so counting those values
                // finds the commands; -dbExists -server=. -user sa -password x yields exactly one.
                // An option whose value is literally true also counts.
                var numberOfSetArguments = parsedArgs.Values.Count(val => val.Equals("true"));

                if (numberOfSetArguments == 0)
                    throw new Exception("At least one command should be specified!");
                if (numberOfSetArguments > 1)
                    throw new Exception("Only one command can be specified!");
            }
            catch (Exception ex)
            {
                // Argument errors exit with 4; the logged text comes from Arguments.ToString,
                // which masks a password entry.
                WriteErrorToFile(parsedArgs.ToString(), ex);
                Environment.ExitCode = 4;
                return;
            }

            string command = parsedArgs.SingleOrDefault(pair => pair.Value == "true").Key;
            MsSqlServerHelper dbHelper;
            ConfigUpdateHelper configHelper;

            // Even an unknown command builds the database helper here, so server, user and
            // password must be present before the switch reports the command as unknown.
            try
            {
                if (command == "updateConfig")
                {
                    // A missing key makes the dictionary indexer throw KeyNotFoundException, which
                    // the catch below turns into exit code 3, as it does any failure of the two
                    // config commands.
                    configHelper = new ConfigUpdateHelper(parsedArgs["newConfig"], parsedArgs["existingConfig"]);
                    configHelper.UpdateConfig();
                    return;
                }
                else if (command == "updateOptions")
                {
                    configHelper = new ConfigUpdateHelper(parsedArgs["optionsFile"]);
                    configHelper.UpdateOptions(parsedArgs["optionsPrefix"]);
                    return;
                }
                else
                    dbHelper = new MsSqlServerHelper(parsedArgs["server"], parsedArgs["user"], parsedArgs["password"]);
            }
            catch (Exception ex)
            {
                WriteErrorToFile(parsedArgs.ToString(), ex);
                Environment.ExitCode = 3;
                return;
            }
            try
            {
                // Stays 0 unless a case or catch below changes it: 1 for a failed connection
                // check, 70 for a missing database, SQL errors mapped by number, 3 for argument
                // exceptions and 5 for anything else.
                Environment.ExitCode = 0;
                switch (command)
                {
                    case "connection":
                        try
                        {
                            // CheckConnection wraps SQL errors in a plain Exception, so this case
                            // never reaches the SqlException mapping and reports 1 instead.
                            dbHelper.CheckConnection();
                        }
                        catch (Exception ex)
                        {
                            WriteErrorToFile(ex);
                            Environment.ExitCode = 1;
                        }
                        break;
                    case "updateConnectionStr":
                        // A missing newConfigFile key ends in exit code 5, since
                        // KeyNotFoundException falls through to the general catch.
                        dbHelper.UpdateConnectionString(parsedArgs["newConfigFile"], parsedArgs["server"], parsedArgs["user"],
                            parsedArgs["password"]);
                        break;
                    case "dbExists":
                        Environment.ExitCode = dbHelper.IsDataBaseExists() ? 0 : 70;
                        break;
                    case "dbCreate":
                        dbHelper.CreateDataBase();
                        break;
                    case "dbCreateObjects":
                        // KeyNotFoundException from the indexer is not an ArgumentException, so
                        // this explicit check keeps a missing script at exit code 3 instead of 5.
                        if (!parsedArgs.Keys.Contains("script"))
                            throw new ArgumentException("Wrong parameters! 'script' argument should be specified for the command 'dbCreateObjects'!");
                        dbHelper.ExecuteScript(File.ReadAllText(parsedArgs["script"]));
                        break;
                    case "dbCreateCEObjects":
                        if (!parsedArgs.Keys.Contains("script"))
                            throw new ArgumentException("Wrong parameters! 'script' argument should be specified for the command 'dbCreateCEObjects'!");
                        dbHelper.ExecuteCEUpdateScript(parsedArgs["script"]);
                        break;
                    default:
                        throw new Exception(string.Format("Unknown command '{0}' was specified!", command));
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                WriteErrorToFile(string.Format("Command arguments: {0}, exception error number: {1}", parsedArgs.ToString(),
                    ex.Number), ex);

                if (ex.Number == 18456 || ex.Number == 18452)
                    Environment.ExitCode = 2; //Authentication error
                else if (ex.Number == 5170)
                    Environment.ExitCode = 6; //Wrong file path
                else if (ex.Number == 2714)
                    Environment.ExitCode = 7; //Object already exists in the database.
                else if (ex.Number == 53)
                    Environment.ExitCode = 9; //Server is not found or not accessible.
                else
                    Environment.ExitCode = 8; //Unknown sql server error.
            }
            catch (ArgumentException ex)
            {
                WriteErrorToFile(parsedArgs.ToString(), ex);
                Environment.ExitCode = 3;
            }
            catch (Exception ex)
            {
                WriteErrorToFile(parsedArgs.ToString(), ex);
                Environment.ExitCode = 5;
            }
        }
    }
}
