/*
 * Collects reference-book descriptions for list-valued attributes found during metadata export, in
 * insertion order. Each item is parsed from the attribute's source options text, read line by
 * line. That text gives the editor kind and whether the book lists objects or fixed values. It
 * also gives the target type name and its key attribute, and for value lists the lines themselves.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Converter
{
    internal class ReferenceBookItem
    {
        public Welletec.Pilot.DataClasses.MType Type { get; set; }
        public ReferenceBookAttrEditorType EditorType { get; set; }
        public MAttribute Attribute { get; set; }
        public string ObjectTypeName { get; set; }
        public string OldKeyAttribute { get; set; }
        public ReferenceBookKind Kind { get; set; }
        public IEnumerable<string> Values { get; set; }
        public bool IsEditable { get; set; }
    }

    internal class ReferenceBook
    {
        public IEnumerable<ReferenceBookItem> ReferenceBookItems => _referenceBookItems;
        private readonly List<ReferenceBookItem> _referenceBookItems = new List<ReferenceBookItem>();

        public void AddReferenceBookItem(MAttribute attribute, MType type, string oldTypeValue, bool isEditable)
        {
            ReferenceBookItem refItem = new ReferenceBookItem()
            {
                Attribute = attribute,
                Type = type,
                EditorType = GetEditorType(oldTypeValue),
                ObjectTypeName = GetReferenceBookObjectTypeName(oldTypeValue),
                OldKeyAttribute = GetReferenceBookObjectKeyAttribute(oldTypeValue),
                Kind = GetReferenceBookKind(oldTypeValue),
                Values = GetReferenceBookValues(oldTypeValue),
                IsEditable = isEditable
            };

            _referenceBookItems.Add(refItem);
        }

        /// <summary>
        /// For enum books, every line becomes a value, including empty lines: "A\nB\n" gives "A",
        /// "B" and "". Object books get an empty list.
        /// </summary>
        private IEnumerable<string> GetReferenceBookValues(string oldOptions)
        {
            var list = new List<string>();
            var kind = GetReferenceBookKind(oldOptions);
            if (kind == ReferenceBookKind.Enum)
            {
                list = oldOptions.Split(new[] { '\n' }).ToList();
            }

            return list;
        }

        /// <summary>
        /// The text is matched anywhere in the options. Its presence means an object book, and its
        /// absence means a fixed-value book.
        /// </summary>
        private ReferenceBookKind GetReferenceBookKind(string oldOptions)
        {
            if (oldOptions.Contains("Справочник"))
            {
                return ReferenceBookKind.Object;
            }

            return ReferenceBookKind.Enum;
        }

        /// <summary>
        /// Any occurrence of "ComboBox" picks the combo-box editor; otherwise the dialog editor is
        /// used.
        /// </summary>
        private ReferenceBookAttrEditorType GetEditorType(string oldOptions)
        {
            if (oldOptions.Contains("ComboBox"))
            {
                return ReferenceBookAttrEditorType.ComboBox;
            }

            return ReferenceBookAttrEditorType.Dialog;
        }

        /// <summary>
        /// The first line containing the marker wins. The text between the first and second '=' is
        /// returned, trimmed. A line with "= Doc " after the marker gives "Doc". With no such line,
        /// the result is an empty string.
        /// </summary>
        private string GetReferenceBookObjectTypeName(string oldOption)
        {
            var optionsArray = oldOption.Split(new[] { '\n' });
            foreach (var option in optionsArray)
            {
                if (option.Contains("Тип="))
                {
                    return option.Split(new char[] { Convert.ToChar("=") })[1].Trim();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Works the same way as the type-name lookup, but for the key-attribute line. With no such
        /// line, the result is an empty string.
        /// </summary>
        private string GetReferenceBookObjectKeyAttribute(string oldOption)
        {
            var optionsArray = oldOption.Split(new[] { '\n' });
            foreach (var option in optionsArray)
            {
                if (option.Contains("Ключевой атрибут="))
                {
                    return option.Split(new char[] { Convert.ToChar("=") })[1].Trim();
                }
            }

            return string.Empty;
        }
    }
}
