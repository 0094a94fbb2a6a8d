// Stand-in for DevExpress.XtraReports.Parameters: a report parameter (name, value, its type) and the
// report's parameter list.
using System;
using System.Collections.ObjectModel;

namespace DevExpress.XtraReports.Parameters
{
    public class Parameter
    {
        private Type _type;

        public string Name { get; set; }

        public bool MultiValue { get; set; }

        public object Value { get; set; }

        /// <summary>The declared type, else the value's own type (string for none).</summary>
        public Type Type
        {
            get => _type ?? Value?.GetType() ?? typeof(string);
            set => _type = value;
        }
    }

    public class ParameterCollection : Collection<Parameter>
    {
    }
}
