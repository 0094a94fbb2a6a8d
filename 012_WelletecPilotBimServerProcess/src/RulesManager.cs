/*
 * Defines a fixed catalogue of file-processing rules, one Create rule and one Update rule for each
 * of eleven file extensions, each under its own constant Guid. The constructor registers all 22
 * rules in a dictionary keyed by id. GetRule looks up one rule by id and GetRules returns them
 * all. SupportedFileExtensions lists the same eleven extensions as a separate static list. That
 * list has to be kept in step with the constructor by hand, because nothing in the class derives
 * one from the other.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process
{
    internal class RulesManager
    {
        /// <summary>
        /// Rules are stored and found under these exact values, so changing one means GetRule with
        /// the previous id no longer finds the rule.
        /// </summary>
        public static Guid CreateIFCFileRuleId = new Guid("D4CFF8D4-D30E-4C0D-B63C-D43CAB7E0135");
        public static Guid UpdateIFCFileRuleId = new Guid("A9715665-553B-4912-BAF0-7192A4552DBF");

        public static Guid CreateSTPFileRuleId = new Guid("983014EA-9698-405B-AAF5-D8A37E735355");
        public static Guid UpdateSTPFileRuleId = new Guid("6449DBD6-D3D7-4601-86FF-565CB58556C6");

        public static Guid CreateSTEPFileRuleId = new Guid("02FBBE31-5569-48AB-A6A7-705641A824EF");
        public static Guid UpdateSTEPFileRuleId = new Guid("5BB0C2FE-2CED-4419-A565-3CD71D0CFFA7");

        public static Guid CreateSATFileRuleId = new Guid("7E48C518-6852-4005-BF45-999790183904");
        public static Guid UpdateSATFileRuleId = new Guid("188BF2A5-5C5A-4680-9060-31B907BFF2CE");

        public static Guid CreateJTFileRuleId = new Guid("37930967-24DD-4DB5-9458-5AC9988A0899");
        public static Guid UpdateJTFileRuleId = new Guid("AD3EE1F4-76AD-488E-A249-8BA71B814021");

        public static Guid CreateSTLFileRuleId = new Guid("1887044B-0708-4DE7-B93E-B4F4E06BE739");
        public static Guid UpdateSTLFileRuleId = new Guid("54DC0E5E-05AB-4F21-AEA0-48BBEFEBC1AB");

        public static Guid CreateIGSFileRuleId = new Guid("D39C9D31-DFA9-4541-B5F3-CDA61F2AC1BC");
        public static Guid UpdateIGSFileRuleId = new Guid("47BFB931-8EB6-4E2D-BBCE-44D68CB50C9A");

        public static Guid CreateIGESFileRuleId = new Guid("BC0C1439-4CA8-4C0B-8758-936E3224669D");
        public static Guid UpdateIGESFileRuleId = new Guid("14A4A7AD-79BB-47B5-823F-7C8116E723C9");

        public static Guid CreateLAZFileRuleId = new Guid("D1AB96C1-F784-417B-8439-3F52ADC14827");
        public static Guid UpdateLAZFileRuleId = new Guid("2E8ED912-25F4-4A34-9829-4C604C563D63");

        public static Guid CreateLASFileRuleId = new Guid("F166EE34-2F93-4A49-9BC3-42B67C1F5070");
        public static Guid UpdateLASFileRuleId = new Guid("EA5D4D68-32B0-4AAF-B214-5E37B1CF70A6");

        public static Guid CreateE57FileRuleId = new Guid("CB03316A-86AF-45DA-BB4A-307C4A48E443");
        public static Guid UpdateE57FileRuleId = new Guid("90594D20-2447-4BBE-8C67-625EDAD262C9");

        /// <summary>
        /// Each RulesManager instance builds its own dictionary, so rules added through CreateRule
        /// on one instance are not visible from another.
        /// </summary>
        private readonly Dictionary<Guid, DRule> _rules = new Dictionary<Guid, DRule>();
        /// <summary>
        /// Extensions are lowercase with a leading dot, the same form given as FileExtension to the
        /// rules below; a new format needs an entry here plus a Create and Update pair in the
        /// constructor.
        /// </summary>
        public static readonly List<string> SupportedFileExtensions = new List<string>()
        {
            ".ifc",
            ".stp",
            ".step",
            ".sat",
            ".jt",
            ".stl",
            ".igs", 
            ".iges",
            ".laz",
            ".las",
            ".e57"
        };

        /// <summary>
        /// Each extension gets both change types; ".igs" and ".iges", like ".stp" and ".step", are
        /// registered as separate extensions with their own rule ids.
        /// </summary>
        public RulesManager()
        {
            CreateRule(CreateIFCFileRuleId, ChangeType.Create, ".ifc");
            CreateRule(UpdateIFCFileRuleId, ChangeType.Update, ".ifc");

            CreateRule(CreateSTPFileRuleId, ChangeType.Create, ".stp");
            CreateRule(UpdateSTPFileRuleId, ChangeType.Update, ".stp");

            CreateRule(CreateSTEPFileRuleId, ChangeType.Create, ".step");
            CreateRule(UpdateSTEPFileRuleId, ChangeType.Update, ".step");

            CreateRule(CreateSATFileRuleId, ChangeType.Create, ".sat");
            CreateRule(UpdateSATFileRuleId, ChangeType.Update, ".sat");

            CreateRule(CreateJTFileRuleId, ChangeType.Create, ".jt");
            CreateRule(UpdateJTFileRuleId, ChangeType.Update, ".jt");

            CreateRule(CreateSTLFileRuleId, ChangeType.Create, ".stl");
            CreateRule(UpdateSTLFileRuleId, ChangeType.Update, ".stl");

            CreateRule(CreateIGSFileRuleId, ChangeType.Create, ".igs");
            CreateRule(UpdateIGSFileRuleId, ChangeType.Update, ".igs");
            CreateRule(CreateIGESFileRuleId, ChangeType.Create, ".iges");
            CreateRule(UpdateIGESFileRuleId, ChangeType.Update, ".iges");

            CreateRule(CreateLAZFileRuleId, ChangeType.Create, ".laz");
            CreateRule(UpdateLAZFileRuleId, ChangeType.Update, ".laz");

            CreateRule(CreateLASFileRuleId, ChangeType.Create, ".las");
            CreateRule(UpdateLASFileRuleId, ChangeType.Update, ".las");

            CreateRule(CreateE57FileRuleId, ChangeType.Create, ".e57");
            CreateRule(UpdateE57FileRuleId, ChangeType.Update, ".e57");
        }

        public IEnumerable<DRule> GetRules()
        {
            // Returns the dictionary's live value collection, so rules added later through
            // CreateRule also appear in an enumeration taken earlier.
            return _rules.Values;
        }

        /// <summary>
        /// Also usable by callers to add rules beyond the built-in ones.
        /// </summary>
        public DRule CreateRule(Guid ruleId, ChangeType changeType, string fileExtension)
        {
            var rule = new DRule
            {
                ChangeType = changeType,
                FileExtension = fileExtension,
                Id = ruleId
            };
            // Assigning through the indexer replaces an existing rule with the same id instead of
            // throwing as Add would, so the last registration wins.
            _rules[rule.Id] = rule;
            return rule;
        }

        public DRule GetRule(Guid ruleId)
        {
            DRule rule;
            // For an unknown id, TryGetValue leaves rule at the default value of DRule, which is
            // returned instead of an exception.
            _rules.TryGetValue(ruleId, out rule);
            return rule;
        }
    }
}
