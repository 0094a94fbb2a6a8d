/*
 * Keeps the automation scripts in the AutomationConfig list of the database metadata, matching
 * them by exact, case-sensitive name. Delete and Apply each read the metadata fresh, change the
 * list in memory and write the whole metadata back, blocking until the server call ends. Modify
 * and Create return a builder that only records changes, and nothing reaches the server until
 * Apply. Apply then runs the recorded changes in the order they were added, either on the existing
 * script of that name or on the new one that Create made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin.Automation
{
    /// <summary>
    /// The automation scripts of an opened database, kept in its metadata (AutomationConfig): each
    /// change reads the metadata, changes the script of that name and writes the metadata back.
    /// </summary>
    public class AutomationModifier : IAutomationModifier
    {
        private readonly IDatabaseContext _databaseContext;

        public AutomationModifier(IDatabaseContext databaseContext)
        {
            _databaseContext = databaseContext;
        }

        public IAutomationScriptModifier Modify(string name)
        {
            // No script is made here, so Apply looks the name up and throws if it is absent.
            return new AutomationScriptModifier(_databaseContext, name, null);
        }

        public IAutomationScriptModifier Create(string name, out AutomationScript script)
        {
            // The new script starts with no triggers, written as the empty list "[]", and no code;
            // the caller's out value is this same object, so anything set on it before Apply is
            // written too.
            script = new AutomationScript { Name = name, Triggers = "[]", CSharpCode = string.Empty };
            return new AutomationScriptModifier(_databaseContext, name, script);
        }

        public void Delete(string name)
        {
            var metadata = _databaseContext.GetMetadata();
            // The metadata is written back only when at least one script was removed, so deleting
            // an unknown name makes no server call.
            if (metadata.AutomationConfig.RemoveAll(x => x.Name == name) > 0)
                Update(_databaseContext, metadata);
        }

        public IEnumerable<AutomationScript> GetCurrentScripts()
        {
            // Each call reads the metadata from the context anew.
            return _databaseContext.GetMetadata().AutomationConfig;
        }

        private class AutomationScriptModifier : IAutomationScriptModifier
        {
            private readonly IDatabaseContext _databaseContext;
            private readonly string _name;
            /// <summary>
            /// Null when the modifier edits an existing script; otherwise the script Create made,
            /// which is added to the list on Apply.
            /// </summary>
            private readonly AutomationScript _created;
            /// <summary>
            /// Changes recorded by Rename and SetPaused and run in order on the script in Apply;
            /// Rename("b") followed by Rename("c") leaves the name "c".
            /// </summary>
            private readonly List<Action<AutomationScript>> _changes = new List<Action<AutomationScript>>();

            public AutomationScriptModifier(IDatabaseContext databaseContext, string name, AutomationScript created)
            {
                _databaseContext = databaseContext;
                _name = name;
                _created = created;
            }

            public IAutomationScriptModifier Rename(string newName)
            {
                _changes.Add(x => x.Name = newName);
                return this;
            }

            public IAutomationScriptModifier SetPaused(bool isPaused)
            {
                _changes.Add(x => x.IsPaused = isPaused);
                return this;
            }

            public Task<ScriptValidationResult> ValidateCSharpAsync(string csharpCode)
            {
                // Validation goes straight to the server and touches neither the recorded changes
                // nor the metadata.
                return _databaseContext.ServerAdminAsyncApi.ValidateCSharpScriptAsync(csharpCode);
            }

            public void Apply()
            {
                var metadata = _databaseContext.GetMetadata();
                var script = _created;
                if (script != null)
                {
                    // The duplicate check uses the name given to Create, so a second Apply on the
                    // same modifier throws because the first one already added the script.
                    if (metadata.AutomationConfig.Any(x => x.Name == _name))
                        throw new InvalidOperationException($"An automation script named {_name} exists already.");
                    metadata.AutomationConfig.Add(script);
                }
                else
                {
                    script = metadata.AutomationConfig.FirstOrDefault(x => x.Name == _name);
                    if (script == null)
                        throw new InvalidOperationException($"No automation script is named {_name}.");
                }

                // The changes act on the object inside the metadata just read, so the write below
                // carries them.
                foreach (var change in _changes)
                    change(script);
                Update(_databaseContext, metadata);
            }
        }

        private static void Update(IDatabaseContext databaseContext, DMetadata metadata)
        {
            // Blocks the calling thread until the server has stored the metadata; a server failure
            // comes out as this call's exception.
            databaseContext.ServerAdminAsyncApi.UpdateMetadataAsync(databaseContext.DatabaseName, metadata).GetAwaiter().GetResult();
        }
    }
}
