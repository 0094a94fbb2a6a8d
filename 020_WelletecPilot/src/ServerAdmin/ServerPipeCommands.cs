/*
 * Registers the server's file-archive and info commands in a caller-owned list. Each entry pairs
 * names, a description, parameter hints and a handler lambda that validates console arguments and
 * then sends a PipeCommand through the shared CommandSender. Most commands use SendCommand, which
 * copies positional arguments, in order, onto named keys. The two migration commands check fixed
 * positions and the document version, then parse trailing key=value options through a table of
 * handlers. Any validation failure prints one message to the console and returns without sending
 * anything, and args[0] becomes the CommandName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.Pipes;

namespace Welletec.Pilot.ServerAdmin
{
    internal static class ServerPipeCommands
    {
        /// <summary>
        /// Console messages printed when a required positional argument is absent; each is paired
        /// with its argument key at the call site or in the migration checks.
        /// </summary>
        private const string cDatabaseMissedMessage = "Database name is not specified";
        private const string cFaNameMissedMessage = "File archive name is not specified";
        private const string cDestFolderMissedMessage = "Destination folder is not specified";
        private const string cSourceFaMissed = "Source file archive is not specified";
        private const string cDestFaMissed = "Destination file archive is not specified";
        private const string cDocVersionMissed = "Document version is not specified";
        private const string cUrlFileArchiveMissedMessage = "Url for s3 is not specified";
        private const string cAccessKeyFileArchiveMissedMessage = "Access key is not specified";
        private const string cSecretKeyFileArchiveMissedMessage = "Secret access key is not specified";
        private const string cVirtulaHostedFileArchiveMissedMessage = "Virtual-Hosted-style param is not specified";
        private const string cRegionFileArchiveMissedMessage = "Region is not specified";
        private const string cTempFolderFileArchiveMissedMessage = "Temp folder is not specified";
        
        /// <summary>
        /// Optional migration parameters as (command-line key, PipeCommand.Args key, handler). Keys
        /// are compared after the argument is lowercased, so entries must be written in lower case;
        /// "--parentid" therefore also accepts "--parentId" as shown in the help.
        /// </summary>
        private static readonly List<Tuple<string, string, Func<string, string, PipeCommand, bool>>> _predefinedMigrationOptParams = 
            new List<Tuple<string,string, Func<string,string,PipeCommand,bool>>>
            {
                new Tuple<string, string, Func<string, string, PipeCommand, bool>>("--from", "datefrom", FromDateHandler),
                new Tuple<string, string, Func<string, string, PipeCommand, bool>>("--to", "dateto", ToDateHandler),
                new Tuple<string, string,Func<string,string,PipeCommand, bool>>("--mask", "filemask", MaskHandler ),
                new Tuple<string, string,Func<string,string,PipeCommand, bool>>("--parentid", "parentId", ParentIdHandler ),
            };

        #region Методы

        /// <summary>
        /// Appends all commands to the list in this order and captures commandSender in each
        /// lambda, so the sender must stay usable for as long as the commands can run.
        /// </summary>
        public static void Register(List<CommandParams> commands, CommandSender commandSender)
        {
            commands.Add(new CommandParams()
            {
                Names = {"-fam", "--famigrate"},
                Description = "Migrate files from one file archive to another",
                Function = args =>
                {
                    MigrateFilesBetweenArchives(commandSender, args);
                },
                Params =
                {
                    "{database name}", "{source file archive}", "{destination file archive}", "{document version}","[--from={from date}]", "[--to={to date}]", "[--mask={file mask}]",
                    "[--parentId={parentId}]"
                }
            });
            commands.Add(new CommandParams
            {
                Names = { "-fama", "--famigrateanalysis" },
                Description = "Perform files migration preanalysis",
                Function = args =>
                {
                    MigrateFilesAnalysisCommand(commandSender, args);
                },
                Params =
                {
                    "{database name}", "{source file archive}",  "{document version}","[--from={from date}]", "[--to={to date}]", "[--mask={file mask}]",
                    "[--parentId={parentId}]"
                }
            });
            commands.Add(new CommandParams()
            {
                Names = { "-fav", "--faverify" },
                Description = "Verify an integrity of the file archive",
                Function = args =>
                {
                    // The descriptor order must match the Params order, because SendCommand maps
                    // descriptor i to args[i + 1].
                    SendCommand(commandSender, args, new Tuple<string, string>("databaseName",cDatabaseMissedMessage));
                },
                Params = { "{database name}" }
            });
            commands.Add(new CommandParams()
            {
                Names = { "-fai", "--fainfo" },
                Description = "Get database file archive(s) information",
                Function = args =>
                {
                    SendCommand(commandSender, args, new Tuple<string, string>("databaseName",cDatabaseMissedMessage));
                },
                Params = { "{database name}" }
            });
            commands.Add(new CommandParams()
            {
                Names = { "-faa", "--faadd" },
                Description = "Add a new file archive to the database",
                Function = args =>
                {
                    SendCommand(commandSender, args,  
                        new Tuple<string, string>("databaseName",cDatabaseMissedMessage),
                        new Tuple<string, string>("filearchivename",cFaNameMissedMessage),
                        new Tuple<string, string>("destination",cDestFolderMissedMessage));
                },
                Params = { "{database name}", "{file archive name}", "{destination folder}" }
            });
            commands.Add(new CommandParams
            {
                Names = { "-faas3", "--faadds3" },
                Description = "Add a new s3 file archive to the database",
                Function = args =>
                {
                    // Eight required values, all sent as raw strings; nothing here parses
                    // isVirtualHosted or region, so their format is left to the server.
                    SendCommand(commandSender, args,  
                        new Tuple<string, string>("databaseName",cDatabaseMissedMessage),
                        new Tuple<string, string>("filearchivename",cFaNameMissedMessage),
                        new Tuple<string, string>("urlfilearchive",cUrlFileArchiveMissedMessage),
                        new Tuple<string, string>("accesskeyfilearchive",cAccessKeyFileArchiveMissedMessage),
                        new Tuple<string, string>("privatekeyfilearchive",cSecretKeyFileArchiveMissedMessage),
                        new Tuple<string, string>("temporaryFolder",cTempFolderFileArchiveMissedMessage),
                        new Tuple<string, string>("isVirtualHosted",cVirtulaHostedFileArchiveMissedMessage),
                        new Tuple<string, string>("region",cRegionFileArchiveMissedMessage));
                },
                Params = { "{database name}", "{file archive name}", "{url}", "{access key id}", "{secret access key}",
                    "{temp folder}", "{is virtual hosted}", "{region}" }
            });
            commands.Add(new CommandParams()
            {
                Names = { "-fad", "--fadelete" },
                Description = "Delete file archive from the database",
                Function = args =>
                {
                    SendCommand(commandSender, args, 
                        new Tuple<string, string>("databaseName",cDatabaseMissedMessage),
                        new Tuple<string, string>("filearchivename",cFaNameMissedMessage));
                },
                Params = { "{database name}", "{file archive name}" }
            });
            commands.Add(new CommandParams()
            {
                Names = { "-faw", "--fawritable" },
                Description = "Set file archive writable",
                Function = args =>
                {
                    SendCommand(commandSender, args,  
                        new Tuple<string, string>("databaseName",cDatabaseMissedMessage),
                        new Tuple<string, string>("filearchivename",cFaNameMissedMessage));
                },
                Params = { "{database name}", "{file archive name}" }
            });
            commands.Add(new CommandParams()
            {
                Names = { "-v", "--version" },
                Description = "Show Pilot-Server version.",
                Function = args =>
                {
                    // No descriptors, so only the command name is sent and any further arguments
                    // are ignored.
                    SendCommand(commandSender, args);
                }
            });
            commands.Add(new CommandParams
            {
                Names = {"-l", "--listdb"},
                Description = "List all databases registered on the server.",
                Function = args =>
                {
                    SendCommand(commandSender, args);
                }
            });
        }

        /// <summary>
        /// The first loop checks every required position before anything is built, so a short
        /// argument list sends nothing and prints the message of the first missing value. For
        /// example, with descriptors (databaseName, filearchivename), args ["-fad", "db1"] passes i
        /// = 0 (2 is not less than 2) but fails i = 1 (2 &lt; 3) and prints the file archive name
        /// message. Extra arguments beyond the descriptors are silently dropped.
        /// </summary>
        public static void SendCommand(CommandSender commandSender, string[] args, params Tuple<string,string>[] cmdDescriptors)
        {
            for (int i = 0; i< cmdDescriptors.Length; i++)
            {
                if (args.Length < i + 2)
                {
                    Console.WriteLine(cmdDescriptors[i].Item2);
                    return;
                }
            }

            // Assumes args holds at least the command name; args[0] is read even when there are no
            // descriptors.
            var c = new PipeCommand { CommandName = args[0] };

            for (int i = 0; i < cmdDescriptors.Length; i++)
                c.Args[cmdDescriptors[i].Item1] = args[i + 1];

            // Output follows the send on its own line; the call passes 1000 as its second
            // argument.
            commandSender.SendToServer(c, 1000);
            Console.WriteLine();
        }

        /// <summary>
        /// Positions are fixed: 1 database, 2 source archive, 3 document version. Options start at
        /// index 4, and the command is sent only if every option is accepted.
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

            // The version is checked case-insensitively but forwarded exactly as typed, so "ALL"
            // reaches the server as "ALL".
            if (!IsDocVersionKnown(args[3]))
            {
                Console.WriteLine("Unknown value for parameter {document version}"); 
                return;
            }

            var c = new PipeCommand { CommandName = args[0] };

            c.Args["databaseName"] = args[1];
            c.Args["sourcefilearchive"] = args[2];
            c.Args["documentversion"] = args[3];

            // Options are written straight into c.Args, so after a failure the command is simply
            // discarded rather than partly sent.
            if (AddOptionalParameters(4, args, c))
            {
                commandSender.SendToServer(c, 1000);
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Same flow as the analysis command with an extra destination archive at index 3, which
        /// shifts the document version to index 4 and the options to index 5.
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

            var c = new PipeCommand { CommandName = args[0] };
            
            c.Args["databaseName"] = args[1];
            c.Args["sourcefilearchive"] = args[2];
            c.Args["destfilearchive"] = args[3];
            c.Args["documentversion"] = args[4];

            if (AddOptionalParameters(5, args, c))
            {
                commandSender.SendToServer(c, 1000);
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Walks every argument from startIndex and stops at the first bad one. Each argument must
        /// split into key and value, the key must be in the table, its Args tag must not already be
        /// set, and the handler must accept the value. For example, "--from=01.01.2020
        /// --from=02.01.2020" fails on the second because "datefrom" already exists. Returns true
        /// also when there are no optional arguments.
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

                // Rejecting unknown keys here matters because the loop below would otherwise match
                // nothing and accept the argument without error.
                if (!_predefinedMigrationOptParams.Select(tuple => tuple.Item1).Contains(key))
                {
                    Console.WriteLine($"Unknown key for the named parameter: {key}");
                    return false;
                }
                
                foreach (var tuple in _predefinedMigrationOptParams)
                {
                    if (key == tuple.Item1)
                    {
                        // Duplicates are detected through the Args key the first occurrence wrote,
                        // so a handler that fails never leaves a tag behind to trigger this.
                        if (command.Args.ContainsKey(tuple.Item2))
                        {
                            Console.WriteLine($"Duplicated parameter: {args[i]}");
                            return false;
                        }
                            
                        if (!(tuple.Item3(val, tuple.Item2, command)))
                            return false;
                    }
                }
            }

            return true;
        }
        

        /// <summary>
        /// Requires exactly one '=', so "--mask" alone or a value that itself contains '=' is
        /// rejected. "--from=" yields an empty value that the handler must then refuse. The key is
        /// trimmed and lowercased; the value is only trimmed.
        /// </summary>
        private static bool KeyParameterParsed(string argument, out string key, out string val)
        {
            key = val = null;
            
            var parameter =  argument.Split('=');

            if (parameter.Length != 2)
                return false;
            
            key = parameter[0].Trim().ToLower();
            val = parameter[1].Trim();

            return true;
        }

        /// <summary>
        /// Parses with the current culture, requires a date strictly before today, and stores it
        /// re-formatted as a short date string, which also follows the current culture.
        /// </summary>
        private static bool FromDateHandler(string value, string tag, PipeCommand command)
        {
            if (!IsDateFormat(value, out var fromDateTime))
            {
                Console.WriteLine($"Value for the {{from date}} parameter has invalid format: {value}");
                return false;

            }
            // The comparison is on the date part only, so a value equal to today's date is
            // rejected as well as future ones.
            if (!IsDateValueInInterval(fromDateTime))
            {
                Console.WriteLine("{from date} parameter can not be later than today");
                return false;
            }
            
            command.Args[tag] = fromDateTime.ToShortDateString();
            
            return true;
        }
        
        /// <summary>
        /// Unlike the from date, no range check is applied, and nothing compares it with the from
        /// date.
        /// </summary>
        private static bool ToDateHandler(string value, string tag, PipeCommand command)
        {
            if (!IsDateFormat(value, out var toDateTime))
            {
                Console.WriteLine($"Value for the {{to date}} parameter has invalid format: {value}");
                return false;
            }
            
            command.Args[tag] = toDateTime.ToShortDateString();
            
            return true;
        }

        /// <summary>
        /// The mask is stored as typed, including any surrounding quotes that the format check
        /// strips only for validation.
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
        /// The value is only checked to be a GUID; the original text, not a normalized form of the
        /// parsed value, is what gets sent.
        /// </summary>
        private static bool ParentIdHandler(string value, string tag, PipeCommand command)
        {
            Guid parentId;
            if (!Guid.TryParse(value, out parentId))
            {
                Console.WriteLine($"Illegal format for parentId: {value}");
                return false;
            }

            command.Args[tag] = value;
            
            return true;
        }

        /// <summary>
        /// Accepts exactly "all", "actual" or "nonactual", ignoring case under the current
        /// culture's rules.
        /// </summary>
        private static bool IsDocVersionKnown(string docVersionValue)
        {
            return docVersionValue.Equals("all", StringComparison.CurrentCultureIgnoreCase) 
                   || docVersionValue.Equals("actual", StringComparison.CurrentCultureIgnoreCase) 
                   || docVersionValue.Equals("nonactual", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Empty input, or input that becomes empty after stripping surrounding double quotes, such
        /// as "\"\"", is rejected before the per-entry check.
        /// </summary>
        private static bool IsMaskConformsFormat(string mask)
        {
            if (string.IsNullOrEmpty(mask))
                return false;

            mask = mask.Trim('"');
            
            if (string.IsNullOrEmpty(mask))
                return false;

            // Each ';'-separated entry must be non-empty and free of characters, other than the
            // '*' and '?' wildcards, that are invalid in file names, so "*.pdf;*.docx" passes while
            // "*.pdf;;*.docx" or a trailing ';' fails.
            return mask.Split(';').All(field => field.Length != 0 && !field.Any(ch => ch != '*' && ch != '?' && Path.GetInvalidFileNameChars().Contains(ch)));
        }

        /// <summary>
        /// Uses the current culture's date formats, so whether "03/04/2020" means March or April
        /// depends on the machine's settings.
        /// </summary>
        private static bool IsDateFormat(string val, out DateTime date)
        {
            return DateTime.TryParse(val, out date);
            
        }
        
        /// <summary>
        /// Uses local time; both sides are reduced to their date part before comparing.
        /// </summary>
        private static bool IsDateValueInInterval(DateTime date)
        {
            var today = DateTime.Now;
            return date.Date < today.Date;
        }

        #endregion
    }
}
