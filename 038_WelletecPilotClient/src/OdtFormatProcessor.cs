/*
 * Rewrites an ODT package in place, filling document properties, text fields and placeholders from
 * a key/value dictionary. UpdateDocumentProperties reads every zip entry into memory as ZipItem
 * objects, with mimetype first. It passes meta.xml through UpdateMetaUserDefined, sends the other
 * listed XML parts through UpdateTextFields and ReplacePlaceholdersInTextNodes, and copies
 * everything else as raw bytes. SimpleZipWriter then builds a new archive, using Crc32 and raw
 * deflate for each entry, and its bytes replace the contents of the input stream. Reading finishes
 * completely before the first byte is written back, because source and destination are the same
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Welletec.Pilot.Client.Common.DocumentFormatProcessors;

public class OdtFormatProcessor : IDocumentFormatProcessor
{
    /// <summary>
    /// One entry to write. Data is never null, because a null becomes an empty array. Method
    /// chooses store or deflate, but directories are always written with method 0.
    /// </summary>
    private sealed class ZipItem
    {
        public string Name;
        public byte[] Data;
        public bool IsDirectory;
        public ZipMethod Method;

        public ZipItem(string name, byte[] data, bool isDirectory, ZipMethod method)
        {
            Name = name;
            Data = data ?? new byte[0];
            IsDirectory = isDirectory;
            Method = method;
        }
    }

    // ------------------------------
    // Публичный API
    // ------------------------------
    public void UpdateDocumentProperties(Stream input, Dictionary<string, string> properties)
    {
        // The same stream is both source and destination, so it must be readable and writable;
        // these checks run before anything is read.
        if (input == null) throw new ArgumentNullException("input");
        if (properties == null) throw new ArgumentNullException("properties");
        if (!input.CanRead) throw new ArgumentException("Input stream must be readable.", "input");
        if (!input.CanWrite) throw new ArgumentException("Output stream must be writable.", "input");

        // Если вход не seekable — скопируем в MemoryStream для перемотки.
        Stream sourceStream = input;
        MemoryStream tempSource = null;
        if (!input.CanSeek)
        {
            tempSource = new MemoryStream();
            input.CopyTo(tempSource);
            tempSource.Position = 0;
            sourceStream = tempSource;
        }
        else
        {
            // A seekable input is rewound so the archive is read from its first byte, whatever
            // position the caller left it at.
            sourceStream.Position = 0;
        }

        List<ZipItem> items;

        // leaveOpen keeps the input open after the archive is disposed, because the new bytes are
        // written into it afterwards.
        using (var zipIn = new ZipArchive(sourceStream, ZipArchiveMode.Read, leaveOpen: true))
        {
            // 1) Обязательная часть: mimetype — первой и .Stored
            ZipArchiveEntry mimeEntry = zipIn.GetEntry("mimetype");
            // A package without mimetype fails here, before anything is written, so the input is
            // left unchanged.
            if (mimeEntry == null) throw new InvalidDataException("Invalid ODT: missing 'mimetype' entry.");

            byte[] mimeBytes = ReadAllBytes(mimeEntry);
            items = new List<ZipItem>();
            // The writer emits entries in list order, so adding mimetype first, and Stored, keeps
            // it the first uncompressed entry as ODF requires.
            items.Add(new ZipItem("mimetype", mimeBytes, false, ZipMethod.Stored));

            // 2) Остальные части ODT сохраняем. XML-части (content/styles/meta) обновляем.
            foreach (ZipArchiveEntry e in zipIn.Entries.Where(e => !string.Equals(e.FullName, "mimetype", StringComparison.Ordinal)))
            {
                if (e.FullName.EndsWith("/", StringComparison.Ordinal))
                {
                    // Каталоги в ODT встречаются редко, но не мешают.
                    items.Add(new ZipItem(e.FullName, new byte[0], true, ZipMethod.Stored));
                    continue;
                }

                // XML-части
                if (IsXmlPart(e.FullName))
                {
                    // Only the exact top-level names in IsXmlPart reach here. A nested part such
                    // as an embedded object's content.xml is copied as raw bytes.
                    XDocument doc = LoadXml(e);

                    // meta.xml: обновляем /office:document-meta/office:meta/meta:user-defined[@meta:name='...']
                    if (e.FullName.Equals("meta.xml", StringComparison.OrdinalIgnoreCase))
                    {
                        // meta.xml gets only user-defined property updates; no field or
                        // placeholder replacement is done on it.
                        UpdateMetaUserDefined(doc, properties);
                    }
                    else
                    {
                        // content/styles: обновляем text:user-field-get/text:user-defined и простые плейсхолдеры
                        UpdateTextFields(doc, properties);
                        // Fields are updated before placeholders. settings.xml also takes this
                        // branch.
                        ReplacePlaceholdersInTextNodes(doc, properties);
                    }

                    // Every XML part is serialised again and deflated, whatever method it had in
                    // the source archive.
                    byte[] xmlBytes = SaveXmlUtf8NoBom(doc);
                    items.Add(new ZipItem(e.FullName, xmlBytes, false, ZipMethod.Deflated));
                }
                else
                {
                    // Неизвестные/бинарные части — переносим как есть, Deflated
                    items.Add(new ZipItem(e.FullName, ReadAllBytes(e), false, ZipMethod.Deflated));
                }
            }
        }

        // The temporary copy is no longer needed once every entry has been read into memory.
        if (tempSource != null)
        {
            tempSource.Dispose();
        }

        // 3) Сохраняем шаблон поверх исходного потока
        byte[] finalBytes = SimpleZipWriter.Write(items);
        // On a seekable stream the old bytes are truncated first, so a shorter result leaves no stale tail after the
        // new end-of-central-directory record. Position then returns to 0 so the caller can read the
        // result straight away.
        if (input.CanSeek)
        {
            input.Position = 0;
            input.SetLength(0);
        }
        // On a non-seekable input the new bytes are written at the stream's current position.
        input.Write(finalBytes, 0, finalBytes.Length);
        if (input.CanSeek)
        {
            input.Position = 0;
        }
    }

    // ------------------------------
    // Вспомогательные статики для ODT/XML
    // ------------------------------
    private static readonly XNamespace office = "urn:oasis:names:tc:opendocument:xmlns:office:1.0";
    /// <summary>
    /// Adding a local name to these namespaces builds the qualified names searched below, such as
    /// text:user-field-get or meta:user-defined.
    /// </summary>
    private static readonly XNamespace text   = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";
    private static readonly XNamespace meta   = "urn:oasis:names:tc:opendocument:xmlns:meta:1.0";

    /// <summary>
    /// Matches ${Key} where the key contains letters, digits, underscore, dot or hyphen;
    /// "${order.no}" gives key "order.no", while "${my key}" does not match.
    /// </summary>
    private static readonly Regex DollarPlaceholder = new Regex(@"\$\{(?<k>[A-Za-z0-9_.\-]+)\}", RegexOptions.Compiled);
    /// <summary>
    /// The same key rule without the dollar sign; it also matches the inner {Key} of any ${Key}
    /// left unresolved by the first pass.
    /// </summary>
    private static readonly Regex BracePlaceholder  = new Regex(@"\{(?<k>[A-Za-z0-9_.\-]+)\}", RegexOptions.Compiled);

    /// <summary>
    /// The numeric values are the ZIP compression-method codes and are written directly into the
    /// headers.
    /// </summary>
    private enum ZipMethod : ushort
    {
        Stored = 0,
        Deflated = 8
    }

    // Простая запись ZIP — пишем local header, данные, central dir, EOCD
    // Поддерживает метод хранения (Stored/0) и дефляции (Deflated/8).
    private static class SimpleZipWriter
    {
        // Сигнатуры
        private const uint LocalSig   = 0x04034B50; // 'PK\x03\x04'
        private const uint CentralSig = 0x02014B50; // 'PK\x01\x02'
        private const uint EndSig     = 0x06054B50; // 'PK\x05\x06'

        /// <summary>
        /// Two passes over one MemoryStream. First, a local header and data for each item in list
        /// order, recording a CentralRecord with the header's offset. Then the central directory
        /// from those records. Then the end record, which points back to where the directory
        /// starts. Offsets and sizes go into 32-bit fields and the entry count into 16-bit fields.
        /// </summary>
        public static byte[] Write(IList<ZipItem> items)
        {
            using (var ms = new MemoryStream())
            {
                var central = new List<CentralRecord>(items.Count);
                uint offsetBefore;
                uint centralDirSize;

                foreach (ZipItem it in items)
                {
                    byte[] nameBytes = Encoding.UTF8.GetBytes(it.Name);
                    // Flag bit 11 tells readers that names are UTF-8, so non-ASCII entry names
                    // keep their meaning.
                    ushort gpFlags = 0x0800; // UTF-8 names
                    ushort method = (ushort)it.Method;

                    // Each entry is stamped with the current UTC time at write time; source
                    // timestamps are not carried over.
                    Tuple<ushort, ushort> dt = DosTimeDate(DateTime.UtcNow);

                    byte[] payload;
                    uint crc, uncompSize, compSize;

                    if (it.IsDirectory)
                    {
                        payload = new byte[0];
                        method = 0; // для каталогов только store
                        crc = 0;
                        uncompSize = 0;
                        compSize = 0;
                    }
                    else
                    {
                        uncompSize = (uint)it.Data.Length;
                        // The CRC covers the uncompressed data. Sizes and CRC are known before the
                        // header is written, so no data descriptor follows the payload.
                        crc = Crc32.Compute(it.Data);

                        if (method == (ushort)ZipMethod.Deflated)
                        {
                            payload = Deflate(it.Data);
                        }
                        else
                        {
                            payload = it.Data;
                        }

                        compSize = (uint)payload.Length;
                    }

                    // Taken before the header is written, because the central directory must point
                    // at the header, not the data.
                    long localRecordOffset = ms.Position;

                    // Local file header
                    WriteU32(ms, LocalSig);
                    WriteU16(ms, 20);       // version needed (2.0)
                    WriteU16(ms, gpFlags);  // flags (UTF-8)
                    WriteU16(ms, method);   // compression
                    WriteU16(ms, dt.Item1); // time
                    WriteU16(ms, dt.Item2); // date
                    WriteU32(ms, crc);
                    WriteU32(ms, compSize);
                    WriteU32(ms, uncompSize);
                    WriteU16(ms, (ushort)nameBytes.Length);
                    WriteU16(ms, 0);        // extra len
                    ms.Write(nameBytes, 0, nameBytes.Length);
                    // extra none
                    ms.Write(payload, 0, payload.Length);

                    central.Add(new CentralRecord
                    {
                        NameBytes = nameBytes,
                        GpFlags = gpFlags,
                        Method = method,
                        DosTime = dt.Item1,
                        DosDate = dt.Item2,
                        Crc = crc,
                        CompSize = compSize,
                        UncompSize = uncompSize,
                        LocalOffset = (uint)localRecordOffset,
                        IsDirectory = it.IsDirectory
                    });
                }

                // The central directory starts here; the end record stores this offset.
                offsetBefore = (uint)ms.Position;

                foreach (CentralRecord it in central)
                {
                    WriteU32(ms, CentralSig);
                    WriteU16(ms, 20); // version made by
                    WriteU16(ms, 20); // version needed
                    WriteU16(ms, it.GpFlags);
                    WriteU16(ms, it.Method);
                    WriteU16(ms, it.DosTime);
                    WriteU16(ms, it.DosDate);
                    WriteU32(ms, it.Crc);
                    WriteU32(ms, it.CompSize);
                    WriteU32(ms, it.UncompSize);
                    WriteU16(ms, (ushort)it.NameBytes.Length);
                    WriteU16(ms, 0);  // extra len
                    WriteU16(ms, 0);  // comment len
                    WriteU16(ms, 0);  // disk start
                    WriteU16(ms, 0);  // internal attrs

                    // 0x10 is the MS-DOS directory attribute, set only for directory entries.
                    uint externalAttrs = (uint)(it.IsDirectory ? 0x10 : 0);
                    WriteU32(ms, externalAttrs); // external attrs
                    WriteU32(ms, it.LocalOffset); // rel offset to local header
                    ms.Write(it.NameBytes, 0, it.NameBytes.Length);
                }

                // Size in bytes of all central records, measured from the recorded start.
                centralDirSize = (uint)(ms.Position - offsetBefore);

                // End of central directory
                WriteU32(ms, EndSig);
                WriteU16(ms, 0); // number of this disk
                WriteU16(ms, 0); // disk where central dir starts
                // Single-disk archive, so the count on this disk and the total are the same.
                WriteU16(ms, (ushort)central.Count); // entries on this disk
                WriteU16(ms, (ushort)central.Count); // total entries
                WriteU32(ms, centralDirSize);
                WriteU32(ms, offsetBefore);
                WriteU16(ms, 0); // comment len

                return ms.ToArray();
            }
        }

        /// <summary>
        /// DeflateStream writes raw deflate with no zlib header, which is what ZIP method 8 holds.
        /// The inner using must close before ToArray so the final block is flushed, and leaveOpen
        /// keeps outMs usable.
        /// </summary>
        private static byte[] Deflate(byte[] data)
        {
            using (var outMs = new MemoryStream())
            {
                using (var df = new System.IO.Compression.DeflateStream(outMs, System.IO.Compression.CompressionLevel.Optimal, true))
                {
                    df.Write(data, 0, data.Length);
                }
                return outMs.ToArray();
            }
        }

        /// <summary>
        /// ZIP fields are little-endian, so the low byte comes first; for example, 0x0800 is
        /// written as 00 08.
        /// </summary>
        private static void WriteU16(Stream s, ushort v)
        {
            s.WriteByte((byte)(v & 0xFF));
            s.WriteByte((byte)((v >> 8) & 0xFF));
        }
        private static void WriteU32(Stream s, uint v)
        {
            s.WriteByte((byte)(v & 0xFF));
            s.WriteByte((byte)((v >> 8) & 0xFF));
            s.WriteByte((byte)((v >> 16) & 0xFF));
            s.WriteByte((byte)((v >> 24) & 0xFF));
        }

        // Конвертация .NET DateTime -> DOS time/date (UTC)
        private static Tuple<ushort, ushort> DosTimeDate(DateTime dt)
        {
            // The year is stored as a 7-bit offset from 1980, so it is clamped to 1980–2107 before
            // the offset is taken.
            int year = dt.Year;
            if (year < 1980) year = 1980;
            if (year > 2107) year = 2107;
            year -= 1980;

            int month = dt.Month; if (month < 1) month = 1; if (month > 12) month = 12;
            int day   = dt.Day;   if (day   < 1) day   = 1; if (day   > 31) day   = 31;
            int hour  = dt.Hour;  if (hour  < 0) hour  = 0; if (hour  > 23) hour  = 23;
            int min   = dt.Minute;if (min   < 0) min   = 0; if (min   > 59) min   = 59;
            // DOS time has 2-second resolution in a 5-bit field, so seconds are halved; 45 seconds
            // becomes 22.
            int sec   = dt.Second/2; if (sec < 0) sec=0; if (sec>29) sec=29;

            // Hour goes in bits 11–15, minute in 5–10 and halved seconds in 0–4; 14:37:45 gives
            // 14<<11 + 37<<5 + 22 = 28672 + 1184 + 22 = 29878. The date packs the year offset into
            // bits 9–15, the month into 5–8 and the day into 0–4.
            ushort dosTime = (ushort)((hour << 11) | (min << 5) | sec);
            ushort dosDate = (ushort)((year << 9) | (month << 5) | day);
            return Tuple.Create(dosTime, dosDate);
        }

        /// <summary>
        /// Holds the values the central directory repeats from the local header, plus that header's
        /// offset and whether the entry is a directory.
        /// </summary>
        private sealed class CentralRecord
        {
            public byte[] NameBytes;
            public ushort GpFlags;
            public ushort Method;
            public ushort DosTime;
            public ushort DosDate;
            public uint Crc;
            public uint CompSize;
            public uint UncompSize;
            public uint LocalOffset;
            public bool IsDirectory;
        }
    }

    // CRC32 (стандартный полином)
    private static class Crc32
    {
        /// <summary>
        /// Built once, when the class is first used, and shared by every Compute call.
        /// </summary>
        private static readonly uint[] Table = CreateTable();

        /// <summary>
        /// Reflected CRC-32: start with all ones, fold each byte in through the table, then invert;
        /// an empty array gives 0.
        /// </summary>
        public static uint Compute(byte[] bytes)
        {
            uint crc = 0xFFFFFFFFu;
            for (int i = 0; i < bytes.Length; i++)
            {
                crc = (crc >> 8) ^ Table[(crc ^ bytes[i]) & 0xFF];
            }
            return ~crc;
        }

        /// <summary>
        /// Each entry is the CRC of one byte value after eight shift steps, XOR-ing in the reversed
        /// polynomial whenever the low bit is set.
        /// </summary>
        private static uint[] CreateTable()
        {
            uint[] t = new uint[256];
            const uint poly = 0xEDB88320u;
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int j = 0; j < 8; j++)
                {
                    if ((c & 1) != 0) c = poly ^ (c >> 1); else c >>= 1;
                }
                t[i] = c;
            }
            return t;
        }
    }

    // ------------------------------
    // Работа с документами ODT
    // ------------------------------
    private static bool IsXmlPart(string name)
    {
        // Exact top-level names, compared without regard to case; anything under a folder does not
        // match.
        return name.Equals("content.xml", StringComparison.OrdinalIgnoreCase)
            || name.Equals("styles.xml", StringComparison.OrdinalIgnoreCase)
            || name.Equals("meta.xml", StringComparison.OrdinalIgnoreCase)
            || name.Equals("settings.xml", StringComparison.OrdinalIgnoreCase);
    }

    private static byte[] ReadAllBytes(ZipArchiveEntry entry)
    {
        // Decompresses the whole entry into memory.
        using (Stream s = entry.Open())
        using (MemoryStream ms = new MemoryStream())
        {
            s.CopyTo(ms);
            return ms.ToArray();
        }
    }

    private static XDocument LoadXml(ZipArchiveEntry entry)
    {
        using (Stream s = entry.Open())
        {
            // Сохраняем whitespace, чтобы не поломать форматирование
            return XDocument.Load(s, LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo);
        }
    }

    /// <summary>
    /// Writes UTF-8 without a BOM, keeps the XML declaration and adds no indentation. CloseOutput
    /// false leaves the MemoryStream open, and the writer is disposed before ToArray so its output
    /// is flushed.
    /// </summary>
    private static byte[] SaveXmlUtf8NoBom(XDocument doc)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false), // no BOM
                OmitXmlDeclaration = false,
                Indent = false,                  // не трогаем форматирование
                NewLineHandling = NewLineHandling.None,
                CloseOutput = false
            };
            using (XmlWriter xw = XmlWriter.Create(ms, settings))
            {
                doc.Save(xw);
            }
            return ms.ToArray();
        }
    }

    // ------------------------------
    // meta:user-defined (document properties)
    // ------------------------------
    private static void UpdateMetaUserDefined(XDocument metaXml, IDictionary<string, string> props)
    {
        // Кеш существующих user-defined: meta:name -> element
        List<XElement> all = metaXml.Descendants(meta + "user-defined").ToList();

        // For each property, searches for the first user-defined element whose meta:name equals
        // the key, ordinally and case-sensitively, and updates only that one. A null value is
        // written as empty text.
        foreach (KeyValuePair<string, string> kv in props)
        {
            XElement target = null;
            for (int i = 0; i < all.Count; i++)
            {
                if (string.Equals((string)all[i].Attribute(meta + "name"), kv.Key, StringComparison.Ordinal))
                {
                    target = all[i];
                    break;
                }
            }

            if (target != null)
            {
                target.Value = kv.Value ?? string.Empty;
            }
            else
            {
                // ensure meta:meta container exists
                XElement metaContainer = metaXml.Descendants(office + "meta").FirstOrDefault();
                // If office:meta is missing, a new one is created under office:document-meta.
                if (metaContainer == null)
                {
                    // fallback: attach to office:document-meta root if exists
                    XElement root = metaXml.Descendants(office + "document-meta").FirstOrDefault();
                    // With neither office:meta nor office:document-meta present, this property is
                    // skipped without error.
                    if (root == null) continue;
                    metaContainer = new XElement(office + "meta");
                    // AddFirst makes the new office:meta the root's first child.
                    root.AddFirst(metaContainer);
                }

                XElement ud = new XElement(meta + "user-defined", kv.Value ?? string.Empty);
                // New properties go at the end of the container; key "Ref" with value "A1" becomes
                // a user-defined element named "Ref" with text "A1".
                ud.SetAttributeValue(meta + "name", kv.Key);
                metaContainer.Add(ud);
            }
        }
    }

    // ------------------------------
    // text:user-field-get и text:user-defined
    // ------------------------------
    private static void UpdateTextFields(XDocument xml, IDictionary<string, string> props)
    {
        // <text:user-field-get text:name="Key">old</text:user-field-get>
        foreach (XElement uget in xml.Descendants(text + "user-field-get").ToList())
        {
            // Works on a snapshot list. Elements without text:name and names not in the dictionary
            // are left alone, and key lookup uses the dictionary's own comparer. Setting Value
            // replaces all child content with a single text node.
            string name = (string)uget.Attribute(text + "name");
            string val;
            if (name != null && props.TryGetValue(name, out val))
            {
                uget.Value = val ?? string.Empty;
            }
        }

        // <text:user-defined text:name="Key">old</text:user-defined>
        foreach (XElement ud in xml.Descendants(text + "user-defined").ToList())
        {
            // Same rule for user-defined fields: only named, known fields are replaced, and a null
            // value becomes empty text.
            string name = (string)ud.Attribute(text + "name");
            string val;
            if (name != null && props.TryGetValue(name, out val))
            {
                ud.Value = val ?? string.Empty;
            }
        }
    }

    // ------------------------------
    // Плейсхолдеры ${Key} или {Key} в текстовых узлах
    // ------------------------------
    private static void ReplacePlaceholdersInTextNodes(XDocument xml, IDictionary<string, string> props)
    {
        // Проходим по всем текстовым нодам (не трогаем атрибуты)
        foreach (XText tn in xml.DescendantNodes().OfType<XText>().ToList())
        {
            // Each text node is handled on its own, so a placeholder split across nodes, for
            // example by a span, is not matched. Attribute values are not touched.
            string s = tn.Value;
            if (string.IsNullOrEmpty(s)) continue;

            // The dollar form is handled first so that ${Key} is consumed whole; otherwise the
            // brace pass would replace only {Key} and leave a stray "$". With Name=Ann, "Dear
            // ${Name}, {Name}" becomes "Dear Ann, Ann", and an unknown key keeps its original
            // text.
            string replaced = DollarPlaceholder.Replace(s, m =>
            {
                string key = m.Groups["k"].Value;
                string val;
                return props.TryGetValue(key, out val) ? (val ?? string.Empty) : m.Value; // оставляем, если ключ не найден
            });

            // Runs on the output of the first pass, so a substituted value that itself contains
            // {Key} for a known key is replaced as well.
            replaced = BracePlaceholder.Replace(replaced, m =>
            {
                string key = m.Groups["k"].Value;
                string val;
                return props.TryGetValue(key, out val) ? (val ?? string.Empty) : m.Value;
            });

            // The node is written only when the text actually changed, so unaffected nodes are
            // left as they were.
            if (!string.Equals(s, replaced, StringComparison.Ordinal))
                tn.Value = replaced;
        }
    }
}
