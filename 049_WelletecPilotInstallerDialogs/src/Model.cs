/*
 * Holds installer state shared by the dialogs and mirrors most settings into the WiX bootstrapper
 * engine's variables. Getters read the engine variable when it exists and otherwise fall back to a
 * cached field. Setters update the field but write the engine only when the engine already defines
 * that variable, so the model never creates new variables. Bundle information is loaded lazily on
 * first access.
 */
using System;
using System.Linq;
using Welletec.Pilot.Installer.Dialogs.Utilities;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Welletec.Pilot.Installer.Dialogs
{
    public class Model
    {
        private BundleInfo bundleInfo;
        private string installDir;

        private int httpPort;
        private int httpsPort;
        private string login;
        private string sid;
        private string displayName;

        private const string ASSOCIATE_PDF_VARIABLE = "AssociatePdf";
        private const string SHELL_COMMANDS_VARIABLE = "ShellCommands";

        /// <summary>
        /// The bootstrapper supplies the Engine through which every variable accessor below reads
        /// and writes.
        /// </summary>
        public Model(BootstrapperApplication bootstrapper)
        {
            this.Bootstrapper = bootstrapper;
        }

        public BootstrapperApplication Bootstrapper { get; private set; }

        public Engine Engine
        {
            get 
            {
                return this.Bootstrapper.Engine;
            }
        }

        public int FinalResult { get; set; }

        public BundleInfo BundleInfo
        {
            get
            {
                if (bundleInfo == null)
                {
                    // Loaded on first access and cached; if the loader returns null, the next
                    // access tries again.
                    bundleInfo = BundleInfoLoader.Load();
                }

                return bundleInfo;
            }
        }

        public LaunchAction PlannedAction { get; set; }

        public string InstallDir
        {
            get
            {
                // Unlike the other getters, the engine is consulted only while the cached value is
                // empty, so a value set here wins over the engine afterwards.
                if (string.IsNullOrEmpty(installDir))
                {
                    if (Engine.StringVariables.Contains("InstallFolder"))
                        installDir = Engine.StringVariables["InstallFolder"];
                }

                // Strips double quotes from both ends, e.g. "C:\Pilot" in quotes becomes C:\Pilot;
                // quotes inside the path stay.
                return installDir.Trim(new[] { '"' });
            }

            set
            {
                installDir = value;
                SetEngineStringVariable("InstallFolder", value);
            }
        }
        
        public int HttpPort
        {
            get
            {
                // The engine value is reread on every get and overwrites the field; the engine
                // stores numbers as long, narrowed here to int.
                if (Engine.NumericVariables.Contains("HttpPort"))
                    httpPort = (int)Engine.NumericVariables["HttpPort"];

                return httpPort;
            }

            set
            {
                httpPort = value;
                // When the engine has no HttpPort variable, the value lives only in the field.
                if (Engine.NumericVariables.Contains("HttpPort"))
                {
                    Engine.NumericVariables["HttpPort"] = httpPort;
                }
            }
        }

        public int HttpsPort
        {
            get
            {
                if (Engine.NumericVariables.Contains("HttpsPort"))
                    httpsPort = (int)Engine.NumericVariables["HttpsPort"];

                return httpsPort;
            }

            set
            {
                httpsPort = value;
                if (Engine.NumericVariables.Contains("HttpsPort"))
                {
                    Engine.NumericVariables["HttpsPort"] = httpsPort;
                }
            }
        }

        /// <summary>
        /// Write-only and not cached; the value reaches the engine only if a Password variable
        /// already exists there.
        /// </summary>
        public string Password
        {
            set
            {
                SetEngineStringVariable("Password", value);
            }
        }

        public string Login
        {
            get
            {
                if (Engine.StringVariables.Contains("Login"))
                    login = Engine.StringVariables["Login"];

                return login;
            }

            set
            {
                login = value;
                SetEngineStringVariable("Login", value);
            }
        }

        public string Sid
        {
            get
            {
                if (Engine.StringVariables.Contains("Sid"))
                    sid = Engine.StringVariables["Sid"];

                return sid;
            }

            set
            {
                sid = value;
                SetEngineStringVariable("Sid", value);
            }
        }

        public string DisplayName
        {
            get
            {
                if (Engine.StringVariables.Contains("DisplayName"))
                    displayName = Engine.StringVariables["DisplayName"];

                return displayName;
            }

            set
            {
                displayName = value;
                SetEngineStringVariable("DisplayName", value);
            }
        }

        public string CurrentInstallingPackage { get; set; }

        public bool HasPdfIntegrationOptions
        {
            // True only when both variables exist in the engine, so a bundle that defines just one
            // of them offers neither option.
            get { return Engine.StringVariables.Contains(ASSOCIATE_PDF_VARIABLE) && Engine.StringVariables.Contains(SHELL_COMMANDS_VARIABLE); }
        }

        public bool AssociatePdf
        {
            get { return GetEngineFlag(ASSOCIATE_PDF_VARIABLE); }
            set { SetEngineStringVariable(ASSOCIATE_PDF_VARIABLE, value ? "1" : "0"); }
        }

        public bool AddShellCommands
        {
            get { return GetEngineFlag(SHELL_COMMANDS_VARIABLE); }
            set { SetEngineStringVariable(SHELL_COMMANDS_VARIABLE, value ? "1" : "0"); }
        }

        /// <summary>
        /// Treats a missing variable or any value other than "0" as true: "1" gives true, "0" gives
        /// false, and absent gives true.
        /// </summary>
        private bool GetEngineFlag(string name)
        {
            return !Engine.StringVariables.Contains(name) || Engine.StringVariables[name] != "0";
        }

        /// <summary>
        /// Writes only to variables the engine already defines and silently skips the rest.
        /// Semicolons are doubled before storing, e.g. "a;b" becomes "a;;b", while null is written
        /// unchanged.
        /// </summary>
        private void SetEngineStringVariable(string name, string val)
        {
            if (Engine.StringVariables.Contains(name))
            {
                if (val != null)
                {
                    string newVal = val.Replace(";", ";;");
                    Engine.StringVariables[name] = newVal;
                }
                else
                    Engine.StringVariables[name] = val;
            }
        }
    }
}
