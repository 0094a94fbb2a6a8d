/*
 * Supplies PdfSharp with font data from the Windows fonts folder. On construction it scans the
 * .ttf and .otf files and builds a map from a lowercase family|bold|italic key to the file path.
 * ResolveTypeface returns such a key as the face name, which PdfSharp later passes back to GetFont
 * to read the file bytes. A style that is not in the map falls back to the family's regular face,
 * then to the platform's Arial.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace Welletec.Pilot.Client.XpsMerger
{
    public class WindowsFontResolver : IFontResolver
    {
        private readonly Dictionary<string, string> _fontFileByKey;
        private readonly string _fontsFolder;

        private WindowsFontResolver()
        {
            _fontsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Fonts);
            _fontFileByKey = BuildFontIndex();
        }

        /// <summary>
        /// For example ("Arial", true, false) gives "arial|True|False", since bool formats as True
        /// or False. Only the family part is lowercased, so the lookup ignores case on the family
        /// name alone.
        /// </summary>
        public static string MakeFontKey(string family, bool isBold, bool isItalic) =>
            $"{family.ToLowerInvariant()}|{isBold}|{isItalic}";

        private Dictionary<string, string> BuildFontIndex()
        {
            var fontFiles = Directory.EnumerateFiles(_fontsFolder, "*.ttf")
                .Concat(Directory.EnumerateFiles(_fontsFolder, "*.otf"));

            var index = new Dictionary<string, string>();

            {
                foreach (var file in fontFiles)
                {
                    try
                    {
                        using (var pfc = new System.Drawing.Text.PrivateFontCollection())
                        {
                        pfc.AddFontFile(file);
                        // Takes the last family the file added, and a file that yields none is
                        // skipped.
                        var family = pfc.Families.LastOrDefault();
                        if (family == null) continue;
                        foreach (var style in new[]
                                 {
                                     System.Drawing.FontStyle.Regular,
                                     System.Drawing.FontStyle.Bold,
                                     System.Drawing.FontStyle.Italic,
                                     System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic
                                 })
                        {
                            // Each available style gets its own key, so one file can register up
                            // to four keys.
                            if (family.IsStyleAvailable(style))
                            {
                                var key = MakeFontKey(family.Name,
                                                      style.HasFlag(System.Drawing.FontStyle.Bold),
                                                      style.HasFlag(System.Drawing.FontStyle.Italic));
                                // A later file overwrites an earlier one for the same key, so the
                                // last file enumerated wins.
                                index[key] = file;
                            }
                        }
                        }
                    }
                    catch
                    {
                        // A file that cannot be loaded is skipped rather than aborting the whole
                        // index.
                        continue;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Returns null for a face name that is not in the index.
        /// </summary>
        public byte[] GetFont(string faceName) =>
            _fontFileByKey.TryGetValue(faceName, out var file) ? File.ReadAllBytes(file) : null;

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            string key = MakeFontKey(familyName, isBold, isItalic);
            if (_fontFileByKey.TryGetValue(key, out var file))
                return new FontResolverInfo(key);

            // When the exact style is missing, the regular face of the same family is used
            // instead.
            key = MakeFontKey(familyName, isBold: false, isItalic: false);
            if (_fontFileByKey.TryGetValue(key, out file))
                return new FontResolverInfo(key);

            // Last resort: the platform resolver with Arial, keeping the requested style flags.
            return PlatformFontResolver.ResolveTypeface("Arial", isBold, isItalic);
        }

        /// <summary>
        /// Created when the type is initialized, so the fonts folder is scanned once, on first use
        /// of the class.
        /// </summary>
        public static IFontResolver Instance = new WindowsFontResolver();
    }
}
