/*
 * Defines the admin console's command table and the pipe client that carries each command to the
 * server. Register fills a caller-supplied list with aliases, help text and a delegate for each
 * command. Each delegate checks the positional arguments, then builds a PipeCommand whose
 * CommandName is the typed switch args[0] and whose Args dictionary holds the named values. It
 * hands that command to CommandSender, which opens a PipeClient on "pilot_server_admin", prints
 * the server's reply and stops the client. The two migration commands also check a
 * document-version word and parse optional key=value options through a table of handlers. Any
 * validation failure is printed to the console and stops the command before anything is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Welletec.Pilot.Pipes;

namespace Welletec.Pilot.ServerAdmin
{
    /// <summary>
    /// One console command. Params holds only placeholder text for the arguments; the shown
    /// argument checks never read it.
    /// </summary>
    class CommandParams
    {
        /// <summary>
        /// The lists are created here and are readonly, so Register can fill them with
        /// collection-initializer syntax such as Names = { ... }. That syntax adds to the existing
        /// list rather than assigning a new one.
        /// </summary>
        public readonly List<string> Names = new List<string>();
        public readonly List<string> Params = new List<string>();
        public string Description;
        public FunctionDelegate Function;

        #region Internal types

        /// <summary>
        /// The delegate receives the whole argument array, with the command switch itself at index
        /// 0 and its values from index 1 on.
        /// </summary>
        public delegate void FunctionDelegate(string[] args);

        #endregion
    }

    class CommandSender
    {
        public static readonly string SERVER_CONNECTION_TIMEOUT = "Can not connect with the Server due to the timeout.";

        /// <summary>
        /// Opens the pipe with the given timeout in milliseconds, sends one command and prints
        /// whatever SendMessage returns. A timeout prints the fixed SERVER_CONNECTION_TIMEOUT text.
        /// Any other exception prints its source and message instead of reaching the caller.
        /// </summary>
        public void SendToServer(PipeCommand command, int timeOut = 1000)
        {
            try
            {
                var client = new PipeClient(@"pilot_server_admin");
                client.Start(timeOut);

                //send command
                Console.WriteLine(client.SendMessage(command));

                client.Stop();
            }
            catch (TimeoutException)
            {
                Console.WriteLine(SERVER_CONNECTION_TIMEOUT);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Exception Error: [{ex.Source}] {ex.Message}");
            }
        }
    }

    internal static class ServerPipeCommands
    {
        #region Consts

        /// <summary>
        /// Each of these messages is printed when the positional argument it names is missing.
        /// </summary>
        private const string cDatabaseMissedMessage    = "Database name is not specified";
        private const string cFaNameMissedMessage      = "File archive name is not specified";
        private const string cDestFolderMissedMessage  = "Destination folder is not specified";

        private const string cUrlFileArchiveMissedMessage = "Url for s3 is not specified";
        private const string cAccessKeyFileArchiveMissedMessage = "Access key is not specified";
        private const string cSecretKeyFileArchiveMissedMessage = "Secret access key is not specified";
        private const string cVirtulaHostedFileArchiveMissedMessage = "Virtual-Hosted-style param is not specified";
        private const string cRegionFileArchiveMissedMessage = "Region is not specified";
        private const string cTempFolderFileArchiveMissedMessage = "Temp folder is not specified";

        private const string cSourceFaMissed           = "Source file archive is not specified";
        private const string cDestFaMissed             = "Destination file archive is not specified";
        private const string cDocVersionMissed         = "Document version is not specified";

        #endregion

        #region Internal fields

        /// <summary>
        /// Option table for the migration commands. Item1 is the key as typed before '=' and is
        /// compared after lowercasing, so "--parentId=..." matches "--parentid". Item2 is the Args
        /// dictionary key the value is stored under. Item3 checks the value, stores it and returns
        /// false with a printed message on bad input.
        /// </summary>
        private static readonly List<Tuple<string, string, Func<string, string, PipeCommand, bool>>> _predefinedMigrationOptParams
            = new List<Tuple<string, string, Func<string, string, PipeCommand, bool>>>
                  {
                      new Tuple<string, string, Func<string, string, PipeCommand, bool>>("--from",     "datefrom",     FromDateHandler  )
                     ,new Tuple<string, string, Func<string, string, PipeCommand, bool>>("--to",       "dateto",       ToDateHandler    )
                     ,new Tuple<string, string, Func<string, string, PipeCommand, bool>>("--mask",     "filemask",     MaskHandler      )
                     ,new Tuple<string, string, Func<string, string, PipeCommand, bool>>("--parentid", "parentId",     ParentIdHandler  )
                  };

        #endregion

        #region Internal methods

        /// <summary>
        /// Adds ten entries in a fixed order and does not check for duplicate aliases. Every
        /// delegate captures the same commandSender.
        /// </summary>
        public static void Register(List<CommandParams> commands, CommandSender commandSender)
        {

            // Expected layout: switch, database, source archive, destination archive, document
            // version, then any optional key=value options.
            commands.Add(new CommandParams
            {
                Names = { "-fam", "--famigrate" },
                Description = "Migrate files from one file archive to another",
                Function = args => MigrateFilesBetweenArchives(commandSender, args),
                Params = { "{database name}", "{source file archive}", "{destination file archive}", "{document version}", "[-from={from date}]", "[-to={to date}]", "[-mask={file mask}]", "[-parentId={parentId}]" }
            });

            commands.Add(new CommandParams
            {
                Names = { "-fama", "--famigrateanalysis" },
                Description = "Perform files migration preanalysis",
                Function = args => MigrateFilesAnalysisCommand(commandSender, args),
                Params = { "{database name}", "{source file archive}", "{document version}", "[-from={from date}]", "[-to={to date}]", "[-mask={file mask}]", "[-parentId={parentId}]" }
            });

            // A single descriptor means args[1] is sent as "databaseName"; any further arguments
            // are ignored.
            commands.Add(new CommandParams
            {
                Names = { "-fav", "--faverify" },
                Description = "Verify an integrity of the file archive",
                Function = args => SendCommand(commandSender, args, 
                                               new Tuple<string, string>("databaseName", cDatabaseMissedMessage)),
                Params = { "{database name}"}
            });

            commands.Add(new CommandParams
            {
                Names = { "-fai", "--fainfo" },
                Description = "Get database file archive(s) information",
                Function = args => SendCommand(commandSender, args, 
                                               new Tuple<string, string>("databaseName", cDatabaseMissedMessage)),
               Params = { "{database name}"}
            });

            commands.Add(new CommandParams
            {
                Names = { "-faa", "--faadd" },
                Description = "Add a new file archive to the database",
                Function = args => SendCommand(commandSender, args, 
                                               new Tuple<string, string>("databaseName", cDatabaseMissedMessage), 
                                               new Tuple<string, string>("filearchivename", cFaNameMissedMessage), 
                                               new Tuple<string, string>("destination", cDestFolderMissedMessage)), 
               Params = { "{database name}", "{file archive name}", "{destination folder}"}
            });

            // The eight values map in order to the eight descriptor keys. They are sent as raw
            // strings; this side does no format check on the URL, the keys, the virtual-hosted
            // flag or the region.
            commands.Add(new CommandParams
            {
                Names = { "-faas3", "--faadds3" },
                Description = "Add a new s3 file archive to the database",
                Function = args => SendCommand(commandSender, args, 
                                               new Tuple<string, string>("databaseName", cDatabaseMissedMessage), 
                                               new Tuple<string, string>("filearchivename", cFaNameMissedMessage), 
                                               new Tuple<string, string>("urlfilearchive", cUrlFileArchiveMissedMessage),
                                               new Tuple<string, string>("accesskeyfilearchive", cAccessKeyFileArchiveMissedMessage),
                                               new Tuple<string, string>("privatekeyfilearchive", cSecretKeyFileArchiveMissedMessage), 
                                               new Tuple<string, string>("temporaryFolder", cTempFolderFileArchiveMissedMessage), 
                                               new Tuple<string, string>("isVirtualHosted", cVirtulaHostedFileArchiveMissedMessage), 
                                               new Tuple<string, string>("region", cRegionFileArchiveMissedMessage)), 
               Params = { "{database name}", "{file archive name}", "{url}", "{access key id}", "{secret access key}", "{temp folder}", "{is virtual hosted}", "{region}"}
            });

            commands.Add(new CommandParams
            {
                Names = { "-fad", "--fadelete" },
                Description = "Delete file archive from the database",
                Function = args => SendCommand(commandSender, args, 
                                               new Tuple<string, string>("databaseName", cDatabaseMissedMessage), 
                                               new Tuple<string, string>("filearchivename", cFaNameMissedMessage)),
               Params = { "{database name}", "{file archive name}"}
            });

            commands.Add(new CommandParams
            {
                Names = { "-faw", "--fawritable" },
                Description = "Set file archive writable",
                Function = args => SendCommand(commandSender, args, 
                                               new Tuple<string, string>("databaseName", cDatabaseMissedMessage), 
                                               new Tuple<string, string>("filearchivename", cFaNameMissedMessage)),
               Params = { "{database name}", "{file archive name}"}
            });

            // An empty descriptor array needs no values, so only the CommandName goes to the
            // server and any extra arguments are dropped.
            commands.Add(new CommandParams
            {
                Names = { "-v", "--version" },
                Description = "Show Pilot-Server version.",
                Function = args => SendCommand(commandSender, args, 
                                               new Tuple<string, string>[] {})
            });

            commands.Add(new CommandParams
            {
                Names = { "-l", "--listdb" },
                Description = "List all databases registered on the server.",
                Function = args => SendCommand(commandSender, args, 
                                               new Tuple<string, string>[] {})
            });
        }

        /// <summary>
        /// Generic path for commands with fixed positional values only. Descriptor i needs
        /// args.Length of at least i + 2 (the switch plus i + 1 values), and the first one that
        /// fails prints its message and stops the command. For example, "-faa db" has length 2:
        /// descriptor 0 passes, descriptor 1 needs 3, so the file-archive-name message is printed.
        /// args[0] is read unconditionally, so the array must hold at least the switch even when
        /// there are no descriptors.
        /// </summary>
        public static void SendCommand(CommandSender commandSender, string[] args, params Tuple<string, string>[] cmdDescriptors)
        {
            for (int i = 0; i < cmdDescriptors.Length; i++)
                if (args.Length < i + 2)
                {
                    Console.WriteLine(cmdDescriptors[i].Item2);
                    return;
                }

            var command = new PipeCommand { CommandName = args[0] };
            for (int i = 0; i < cmdDescriptors.Length; i++)
                command.Args[cmdDescriptors[i].Item1] = args[i + 1];

            commandSender.SendToServer(command);
            // Adds a blank line after the printed server reply.
            Console.WriteLine();
        }

        /// <summary>
        /// The positional checks run in order, so the message printed always names the first
        /// missing value. The version word sits at index 3 and options start at index 4. The
        /// command is sent only if every option parses.
        /// </summary>
        private static void MigrateFilesAnalysisCommand(CommandSender commandSender, string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine(cDatabaseMissedMessage);
                return;
            }

            if (args.Length < 3)
            {
                Console.WriteLine(cSourceFaMissed);
                return;
            }

            if (args.Length < 4)
            {
                Console.WriteLine(cDocVersionMissed);
                return;
            }
            if (!IsDocVersionKnown(args[3]))
            {
                Console.WriteLine("Unknown value for parameter {document version}");
                return;
            }

            var command = new PipeCommand { CommandName = args[0] };
            command.Args["databaseName"]       = args[1];
            command.Args["sourcefilearchive"]  = args[2];
            command.Args["documentversion"]    = args[3];
            if (AddOptionalParameters(4, args, command))
            {
                commandSender.SendToServer(command);
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Same as the analysis command with one extra positional value, the destination archive.
        /// This moves the version word to index 4 and the options to index 5.
        /// </summary>
        private static void MigrateFilesBetweenArchives(CommandSender commandSender, string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine(cDatabaseMissedMessage);
                return;
            }

            if (args.Length < 3)
            {
                Console.WriteLine(cSourceFaMissed);
                return;
            }

            if (args.Length < 4)
            {
                Console.WriteLine(cDestFaMissed);
                return;
            }

            if (args.Length < 5)
            {
                Console.WriteLine(cDocVersionMissed);
                return;
            }
            if (!IsDocVersionKnown(args[4]))
            {
                Console.WriteLine("Unknown value for parameter {document version}");
                return;
            }

            var command = new PipeCommand { CommandName = args[0] };
            command.Args["databaseName"]       = args[1];
            command.Args["sourcefilearchive"]  = args[2];
            command.Args["destfilearchive"]    = args[3];
            command.Args["documentversion"]    = args[4];
            if (AddOptionalParameters(5, args, command))
            {
                commandSender.SendToServer(command);
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Processes each remaining argument as key=value, checks the key against the option table
        /// and rejects a second use of any option. It then lets the option's handler check the
        /// value and store it. The first failure prints a message and returns false, and the caller
        /// then sends nothing, although the command may already hold some values. No remaining
        /// arguments returns true.
        /// </summary>
        private static bool AddOptionalParameters(int startIndex, string[] args, PipeCommand command)
        {
            for (int i = startIndex; i < args.Length; i++)
            {
                string key, val;
                if (!KeyParameterParsed(args[i], out key, out val))
                {
                    Console.WriteLine($"Optional parameter has an invalid syntax: {args[i]}");
                    return false;
                }

                // This membership test gives an unknown key its own message; the loop below then
                // finds the single matching entry.
                if (!_predefinedMigrationOptParams.Select(tuple => tuple.Item1).Contains(key))
                {
                    Console.WriteLine($"Unknown key for the named parameter: {key}");
                    return false;
                }

                foreach (var paramDesc in _predefinedMigrationOptParams)
                    if (key == paramDesc.Item1)
                    {
                        // Duplicate detection uses the stored Args key, so "--from=a --from=b"
                        // fails on the second one. The positional keys use different names, so
                        // they never collide with option keys.
                        if (command.Args.ContainsKey(paramDesc.Item2))
                        {
                            Console.WriteLine($"Duplicated parameter: {args[i]}");
                            return false;
                        }

                        if (!paramDesc.Item3(val, paramDesc.Item2, command))
                            return false;
                    }
            }

            return true;
        }

        /// <summary>
        /// Needs exactly one '=', so "--mask" with no '=' fails, and so does a value that itself
        /// contains '='. "--mask=" succeeds with an empty value, which the handler then judges. The
        /// key is trimmed and lowercased; the value is only trimmed. Both outputs are null on
        /// failure.
        /// </summary>
        private static bool KeyParameterParsed(string argument, out string key, out string val)
        {
            key = val = null;
            var split = argument.Split('=');
            if (split.Length != 2)
                return false;

            key = split[0].Trim().ToLower();
            val = split[1].Trim();
            return true;
        }

        /// <summary>
        /// Parses with the current culture and rejects any date that is not strictly before today.
        /// It stores the date again with ToShortDateString, so any time part is dropped and the
        /// server receives the local short-date format.
        /// </summary>
        private static bool FromDateHandler(string value, string tag, PipeCommand command)
        {
            DateTime date;
            if (!IsDateFormat(value, out date))
            {
                Console.WriteLine($"Value for the {{from date}} parameter has invalid format: {value}");
                return false;
            }

            if (!IsDateValueInInterval(date))
            {
                Console.WriteLine($"{{from date}} parameter can not be later than today");
                return false;
            }

            command.Args[tag] = date.ToShortDateString();
            return true;
        }

        /// <summary>
        /// Unlike the from date, any parseable date is accepted here, with no range check and no
        /// comparison against the from date.
        /// </summary>
        private static bool ToDateHandler(string value, string tag, PipeCommand command)
        {
            DateTime date;
            if (!IsDateFormat(value, out date))
            {
                Console.WriteLine($"Value for the {{to date}} parameter has invalid format: {value}");
                return false;
            }
            command.Args[tag] = date.ToShortDateString();
            return true;
        }

        /// <summary>
        /// The value is stored exactly as typed, surrounding quotes included. The quote trimming
        /// inside IsMaskConformsFormat works on its own copy of the string.
        /// </summary>
        private static bool MaskHandler(string value, string tag, PipeCommand command)
        {
            if (!IsMaskConformsFormat(value))
            {
                Console.WriteLine($"Illegal format for document extension masks: {value}");
                return false;
            }

            command.Args[tag] = value;
            return true;
        }

        /// <summary>
        /// Guid.TryParse accepts several layouts, such as plain, hyphenated or braced. The original
        /// text is stored rather than a normalized form, so the server receives whichever layout
        /// was typed.
        /// </summary>
        private static bool ParentIdHandler(string value, string tag, PipeCommand command)
        {
            Guid guid;
            if (!Guid.TryParse(value, out guid))
            {
                Console.WriteLine($"Illegal format for parentId: {value}");
                return false;
            }

            command.Args[tag] = value;
            return true;
        }

        /// <summary>
        /// Accepts "all", "actual" or "nonactual" in any letter case. The caller still sends the
        /// value with its original casing.
        /// </summary>
        private static bool IsDocVersionKnown(string docVersionValue)
        {
            return docVersionValue.Equals("all",       StringComparison.CurrentCultureIgnoreCase)
                || docVersionValue.Equals("actual",    StringComparison.CurrentCultureIgnoreCase)
                || docVersionValue.Equals("nonactual", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// A mask list is separated by ';' and may be wrapped in quotes. Every entry must be
        /// non-empty and free of invalid file-name characters other than the '*' and '?'
        /// wildcards, so "*.pdf;*.doc" passes, while
        /// "*.pdf;" fails on its empty last entry.
        /// </summary>
        private static bool IsMaskConformsFormat(string mask)
        {
            if (string.IsNullOrEmpty(mask))
                return false;

            // Trim('"') removes every leading and trailing quote, so an argument made only of
            // quotes ends up empty and is rejected.
            mask = mask.Trim('"');
            if (string.IsNullOrEmpty(mask))
                return false;

            // The set of invalid file-name characters depends on the platform; on Windows it
            // includes '*' and '?', which is why those two wildcards are exempted here.
            return mask.Split(';').All(
                   @field => @field.Length != 0 && !@field.Any(ch => ch != '*' && ch != '?' && Path.GetInvalidFileNameChars().Contains(ch)));
        }

        private static bool IsDateFormat(string val, out DateTime date)
        {
            // Uses the current culture, so how a value such as "01.02.2020" splits into day and
            // month depends on the machine's locale.
            return DateTime.TryParse(val, out date);
        }

        private static bool IsDateValueInInterval(DateTime date)
        {
            var now = DateTime.Now;
            // The comparison is strict and on local calendar days, so yesterday passes while today
            // and every later day fail.
            return date.Date < now.Date;
        }

        #endregion
    }
}
