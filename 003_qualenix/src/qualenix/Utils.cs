/*
 * Static helpers for a WinForms program. They parse and format numbers, dates, durations, byte
 * sizes, fonts and enum flag lists, and they clean up file names, field names and labels. Other
 * helpers escape XML, match text fuzzily, build date-range pack masks and delay calls on the UI
 * thread. Most methods are pure string functions, but several keep process-wide static caches:
 * enum lookups (under a lock), decoded method names, brushes per color, probe paths, pending
 * timers, and lazily found assembly and version data. ParseEnumString emits the comma-separated
 * member list that GetEnumValue reads, and the GetPack* helpers read the year, month and day
 * prefixes that CompressPackMask writes, plus quarter and half-year forms.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Linq;
using Wintellect.PowerCollections;

namespace qualenix
{
    public static class Utils
    {
        /// <summary>
        /// Win32 GetKeyState for a virtual-key code; a negative result (high bit set) means the key
        /// is down and the low bit gives its toggle state.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern short GetKeyState(int i);

        /// <summary>
        /// Parameterless callback type; RunDelayMethod keys its pending timers by instances of it.
        /// </summary>
        public delegate void SimpleMethod();
        /// <summary>
        /// Captured from whichever thread first initializes this static class, so it is null when
        /// that thread has no synchronization context.
        /// </summary>
        private static SynchronizationContext _cnt = SynchronizationContext.Current;
        /// <summary>
        /// Главный контекст для синхронизации с основным потком
        /// </summary>
        public static SynchronizationContext MainSynchronizationContext
        {
            get
            {
                // While nothing was captured or set, each read falls back to the calling thread's
                // current context, which can differ from one caller to the next.
                return _cnt ?? SynchronizationContext.Current;
            }
            set
            {
                _cnt = value;
            }
        }
        private static Assembly _ass_main;
        public static Assembly MainAssembly
        {
            get
            {
                // Only a found assembly is cached; a null result is not stored, so the
                // loaded-assembly search runs again on the next read. LibAssembly and CoreAssembly
                // work the same way.
                return _ass_main ?? (_ass_main = GetAssembly("cyroVel"));
            }
        }
        private static Assembly _ass_lib;
        public static Assembly LibAssembly
        {
            get
            {
                return _ass_lib ?? (_ass_lib = GetAssembly("qualenixLib"));
            }
        }
        private static Assembly _ass_core;
        public static Assembly CoreAssembly
        {
            get
            {
                return _ass_core ?? (_ass_core = GetAssembly("ixreTra"));
            }
        }

        /// <summary>
        /// Возвращает сбоку переданную ссылку
        /// </summary>
        /// <param name="name">Имя сборки</param>
        /// <returns>Сборка или null</returns>
        private static Assembly GetAssembly(string name)
        {
            // Matches the simple name exactly and case-sensitively; the first loaded assembly with
            // that name wins.
            foreach (Assembly ass in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (ass.GetName().Name == name)
                {
                    return ass;
                }
            }
            return null;
        }

        public const string  NO_COPY_FILES = "backup|index|objidx|properties|resources|debug|temppe|class.ini";
        /// <summary>
        /// Mutable list built once from the '|'-separated constant, one entry per name; changing
        /// the list does not change NO_COPY_FILES.
        /// </summary>
        public static List<string> no_copy_files = new List<string>(NO_COPY_FILES.Split('|'));

        private const string RUS_LOWER_CHARS = "абвгдеёжзийклмнопрстуфхцчшщьыъэюя";
        private const string CONSONANTS_CHARS = "БВГДЖЗКЛМНПРСТФХЦЧШЩBCDFHKLMGNPQRSTXZ";
        private const string BRACKETS_CHARS = "([{";
        private const string DEFAULT_ERROR_MESSAGE = "Адресат вызова создал исключение.";
        private const string DIRECTORY_SEPARATOR_STRING = "\\";
        private const string DOUBLE_SEPARATOR_STRING = DIRECTORY_SEPARATOR_STRING + DIRECTORY_SEPARATOR_STRING;
        private const string DOUBLE_NEW_LINE = "\n\n";
        private const string BAD_CHAR_REPLACEMENT = "_";
        private const string DOUBLE_REPLACEMENT = "__";
        private const string SPACE = " ";
        private const string DOUBLE_SPACE = "  ";
        private const char NEW_LINE_CHAR = '\n';
        private const char SPACE_CHAR = ' ';
        /// <summary>
        /// Characters that CorrectFileName turns into '_'; the backslash is not among them, so
        /// directory separators survive.
        /// </summary>
        private static Set<char> FILE_CHARS_EXCLUDE = new Set<char>("&*+/<>!?=:@$%(){}[];',\"~`^#".ToCharArray());
        /// <summary>
        /// Used by BuildFieldName, which maps these to spaces so they break words, and by
        /// CorrectFieldName, which maps them to '_'.
        /// </summary>
        private static Set<char> FIELD_CHARS_EXCIDE = new Set<char>(" ;:/\\\"'!(){}[],-№|?=#$%@*~`<>".ToCharArray());
        /// <summary>
        /// Characters at which TextCut splits text into separate segments.
        /// </summary>
        private static Set<char> TEXT_CUT_DELIMETERS = new Set<char>(" ,;:/\\\"'!(){}[],-№|?".ToCharArray());
        /// <summary>
        /// Membership set behind IsDelimeter.
        /// </summary>
        private static Set<char> TEXT_CHARS_DELIMETR = new Set<char>(" \r\n.;:+-()*&,/\"'\\\t".ToCharArray());
        /// <summary>
        /// Parallel to RUS_LOWER_CHARS: the letter at index i of that string is written as entry i
        /// here, so both must keep the same 33-item order.
        /// </summary>
        private static string[] TRANSLIT_ARRAY = { "a", "b", "v", "g", "d", "e", "yo", "zh", "z", "i", "y", "k", "l", "m", "n", "o", "p", "r", "s", "t", "u", "f", "kh", "ts", "ch", "sh", "shch", "'", "y", "'", "e", "yu", "ya" };
        /// <summary>
        /// Per enum type, a cache from input string to combined value; GetEnumValue touches it only
        /// while holding a lock on this dictionary.
        /// </summary>
        readonly static Dictionary<Type, Dictionary<string, int>> enumMap = new Dictionary<Type, Dictionary<string, int>>();
        /// <summary>
        /// Cache of DecodeMethodName results keyed by the raw input string.
        /// </summary>
        readonly static Dictionary<string, string> methodNameMap = new Dictionary<string, string>();
        /// <summary>
        /// Lower-cased paths already passed to AppDomain.AppendPrivatePath, kept so each one is
        /// added only once.
        /// </summary>
        readonly static Set<string> privatePathsSet = new Set<string>();
        /// <summary>
        /// Pairs of raw character and entity; XmlEncode relies on row 0 being the ampersand and
        /// treats it separately from the other rows.
        /// </summary>
        readonly static string[,] _xmlSpecialChars = { 
          {"&", "&amp;"},
          {"<", "&lt;"},
          {">", "&gt;"},
          {"\"", "&quot;"},
          {"'", "&apos;"}
      };
        /// <summary>
        /// Returns the array itself, so a caller that writes into it changes what XmlEncode and
        /// XmlDecode use.
        /// </summary>
        public static string[,] XmlSpecialChars
        {
            get
            {
                return _xmlSpecialChars;
            }
        }
        /// <summary>
        /// Shared by GenerateOID; one instance avoids the repeated time-based seeds that separate
        /// Random objects created in quick succession can get.
        /// </summary>
        static readonly Random random = new Random();
        /// <summary>
        /// Shared by StringToFont for validation and parsing.
        /// </summary>
        static readonly FontConverter fontConverter = new FontConverter();
        static Version coreVersion = null;
        static int shortVersion = 0;
        /// <summary>
        /// One brush per Color, created on demand by getSolidBrush and kept for the life of the
        /// process.
        /// </summary>
        static Dictionary<Color, SolidBrush> _solid_brush_map = new Dictionary<Color, SolidBrush>();

        public static int ShortVersion
        {
            get
            {
                // 0 marks "not computed yet"; if the build number itself is 0, CoreVersion is read
                // again on every access.
                if (shortVersion == 0)
                {
                    // Build is the third part of Major.Minor.Build.Revision.
                    shortVersion = CoreVersion.Build;
                }
                return shortVersion;
            }
        }
        private static string majorVersion;
        public static string MajorVersion
        {
            get
            {
                if (string.IsNullOrEmpty(majorVersion))
                {
                    // Cached as "Major.Minor", so a version with Major 3 and Minor 1 gives "3.1".
                    majorVersion = CoreVersion.Major + "." + CoreVersion.Minor;
                }
                return majorVersion;
            }
        }
        /// <summary>
        /// The version comes from the loaded qualenixLib assembly and is cached after the first hit.
        /// </summary>
        private static Version CoreVersion
        {
            get
            {
                if (coreVersion == null)
                {
                    // When no assembly of that name is loaded the field stays null and this search
                    // repeats on the next read.
                    foreach (Assembly ass in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (ass.GetName().Name == "qualenixLib")
                        {
                            coreVersion = ass.GetName().Version;
                            break;
                        }
                    }
                }
                return coreVersion;
            }
        }
        static string version;
        public static string Version
        {
            get
            {
                // The full four-part string is cached after the first read.
                return version ?? (version = CoreVersion.ToString());
            }
        }
        public static readonly char ANY_CHAR = '*';
        public static Font DefaultFont
        {
            // Creates a new Font on every read; the caller owns it and disposes it when done.
            get { return new Font("Microsoft Sans Serif", 8.5F); }
        }
        public static string AppPath
        {
            get
            {
                if (appPath == null)
                {
                    // Computed once and ends with a backslash so file names can be appended
                    // directly.
                    appPath = Path.GetDirectoryName(Application.ExecutablePath) + "\\";
                }
                return appPath;
            }
        }
        static string appPath;
        public static string CreateInModeToString(CreateInMode mode)
        {
            // Maps each CreateInMode member to a fixed Russian display label; any other value,
            // such as an undefined integer cast to the enum, gives "?".
            switch (mode)
            {
                case CreateInMode.None:
                    return "Нет";
                case CreateInMode.New:
                    return "Новый";
                case CreateInMode.Copy:
                    return "Кония";
                case CreateInMode.Inherit:
                    return "Наследный";
                case CreateInMode.Link:
                    return "Ссылка";
                default:
                    return "?";
            }
        }
        /// <summary>
        /// Переводит строку вида :None;Group;Export:, в значение,
        /// например, ExportItem.CreateInMode
        /// </summary>
        /// <param name="p">Строка</param>
        /// <param name="type">Перечисление</param>
        /// <returns>Значение по умолчанию или nu</returns>
        public static int GetEnumValue(string p, Type type)
        {
            // Uses 0 as the fallback, so a string that resolves to no member gives 0.
            return GetEnumValue(p, type, 0);
        }
        public static int GetEnumValue(string p, Type type, int def)
        {
            int ret;
            // Lookup, parsing and cache insert all happen under one lock, so concurrent callers
            // never see the shared per-type dictionaries half updated.
            lock (enumMap)
            {
                Dictionary<string, int> map;
                // Cache hit: returns the value stored for this exact string, with its spaces and
                // name order as given.
                if (enumMap.TryGetValue(type, out map))
                {
                    if (map.TryGetValue(p, out ret))
                    {
                        return ret;
                    }
                }
                // A string that is already an integer is taken as the value itself, so "6" gives 6
                // without any member lookup.
                if (!int.TryParse(p, out ret))
                {
                    // Spaces are dropped and names split on commas; the Set drops duplicates, so
                    // "A, A" counts A only once.
                    Set<string> set = new Set<string>(p.Replace(SPACE, string.Empty).Split(','));
                    FieldInfo[] fields = type.GetFields();
                    foreach (FieldInfo field in fields)
                    {
                        if (field != null)
                        {
                            // Skips the enum's special-name instance field that holds the
                            // underlying value, leaving only the named members.
                            if (!field.IsSpecialName)
                            {
                                if (set.Contains(field.Name))
                                {
                                    // For a static field the argument to GetValue is ignored.
                                    // Matched values are added, so with members A = 1 and B = 4
                                    // the string "A, B" gives 5.
                                    ret += (int)field.GetValue(field);
                                }
                            }
                        }
                    }
                }
                // A result of 0 returns the default and is not cached, so such strings are parsed
                // again on every call.
                if (ret == 0)
                {
                    return def;
                }
                Dictionary<string, int> nm = GetMapFromEnumMap(type);
                // Remove before Add keeps Add from throwing when the key is already present.
                nm.Remove(p);
                nm.Add(p, ret);
            }
            return ret;
        }
        /// <summary>
        /// Get-or-create of the per-type map. It takes no lock itself, so callers must already hold
        /// the enumMap lock, as GetEnumValue does.
        /// </summary>
        private static Dictionary<string, int> GetMapFromEnumMap(Type type)
        {
            Dictionary<string, int> nm;
            if (!enumMap.TryGetValue(type, out nm))
            {
                nm = new Dictionary<string, int>();
                enumMap.Add(type, nm);
            }
            return nm;
        }
        /// <summary>
        /// Восстанавливает текст ошибки
        /// </summary>
        /// <param name="ex">Ошибка</param>
        /// <returns>Сообщение об ошибке</returns>
        public static string RestoreException(Exception ex)
        {
            // Walks the InnerException chain from outermost to innermost, one message per line,
            // leaving out any level whose message equals DEFAULT_ERROR_MESSAGE. For a wrapper with
            // that message around an exception whose message is "Not found", the result is just
            // "Not found".
            StringBuilder sb = new StringBuilder();
            while (ex != null)
            {
                if (ex.Message != DEFAULT_ERROR_MESSAGE)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(Environment.NewLine);
                    }
                    sb.Append(ex.Message);
                }
                ex = ex.InnerException;
            }
            return sb.ToString();
        }
        public static string CorrectFileName(string part)
        {
            // Null and empty input both give an empty string.
            if (string.IsNullOrEmpty(part))
            {
                return string.Empty;
            }
            //выриезаем стандартные символы и две части на части
            part = ReplaceChars(part, FILE_CHARS_EXCLUDE, BAD_CHAR_REPLACEMENT[0]);
            //выриезаем специальные символы и две части на части
            foreach (char ch in Path.GetInvalidPathChars())
            {
                // Characters the platform rejects in paths are replaced as well, after the fixed
                // set.
                part = part.Replace(ch, BAD_CHAR_REPLACEMENT[0]);
            }
            // Repeated until no "__" is left, so any run of underscores ends as one: "a<>b"
            // becomes "a__b" and then "a_b".
            while (part.IndexOf(DOUBLE_REPLACEMENT) > -1)
            {
                part = part.Replace(DOUBLE_REPLACEMENT, BAD_CHAR_REPLACEMENT);
            }
            // Doubled backslashes collapse the same way, leaving single separators.
            while (part.IndexOf(DOUBLE_SEPARATOR_STRING) > -1)
            {
                part = part.Replace(DOUBLE_SEPARATOR_STRING, DIRECTORY_SEPARATOR_STRING);
            }
            //обрезаем длину части
            if (part.Length > 256)
            {
                // Remove(255) keeps the first 255 characters, so only names longer than 256
                // shrink, and then to 255.
                part = part.Remove(255);
            }
            return part;
        }
        public static string ReplaceChars(string text, Set<char> chars, char p)
        {
            // Builds the result one character at a time; text must not be null.
            StringBuilder sb = new StringBuilder();
            foreach (char ch in text.ToCharArray())
            {
                sb.Append(chars.Contains(ch) ? p : ch);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Преобразует строку в TimeSpan
        /// </summary>
        /// <param name="value">Строка</param>
        /// <returns>TimeSpan</returns>
        public static TimeSpan StringToTimeSpan(string value)
        {
            try
            {
                // Null or empty means a zero span.
                if (string.IsNullOrEmpty(value))
                {
                    return TimeSpan.FromMilliseconds(0D);
                }
                int xqDelay;
                // A bare integer counts as milliseconds, so "1500" gives 1.5 seconds.
                if (int.TryParse(value, out xqDelay))
                {
                    return TimeSpan.FromMilliseconds(xqDelay);
                }
                // Any 'P' sends the value to the duration parser, for example "PT2H".
                if (value.IndexOf('P') >= 0)
                {
                    return XQStringToTimeSpan(value);
                }
                // Otherwise the standard converter reads forms such as "01:30:00"; if it throws,
                // the catch below tries the duration parser as a last step.
                TimeSpanConverter ts = new TimeSpanConverter();
                object o = ts.ConvertFromString(value);
                return (TimeSpan)o;
            }
            catch
            {
                // Receives the original string whichever step failed.
                return XQStringToTimeSpan(value);
            }
        }
        public static TimeSpan XQStringToTimeSpan(string value)
        {
            // Null or empty gives a zero span.
            if (string.IsNullOrEmpty(value))
            {
                return new TimeSpan();
            }
            int days = 0;
            int hour = 0;
            int min = 0;
            int sec = 0;
            int millisec = 0;
            bool t = false;
            string number = string.Empty;
            // Reads an ISO 8601-like duration letter by letter, case-insensitively. Other
            // characters collect into number; each designator letter takes the collected text as
            // its part and then clears it. A run that is not an integer gives 0 for that part.
            foreach (char ch in value.ToUpper().ToCharArray())
            {
                switch (ch)
                {
                    case 'P':
                        // 'P' opens the date part and 'T' the time part; any text collected before
                        // either of them is discarded.
                        t = false;
                        break;
                    case 'T':
                        t = true;
                        break;
                    case 'M':
                        // 'M' counts only after 'T', as minutes; a month count before 'T' is
                        // dropped, as is the year count at 'Y'.
                        if (t)
                        {
                            int.TryParse(number, out min);
                        }
                        break;
                    case 'Y':
                        break;
                    case 'D':
                        int.TryParse(number, out days);
                        break;
                    case 'H':
                        int.TryParse(number, out hour);
                        break;
                    case 'S':
                        int.TryParse(number, out sec);
                        break;
                    // 'Z' is read as a millisecond count.
                    case 'Z':
                        int.TryParse(number, out millisec);
                        break;
                    default:
                        // continue skips the reset below, so characters keep accumulating until
                        // the next letter.
                        number += ch;
                        continue;
                }
                number = string.Empty;
            }
            // "P1DT2H30M" gives 1 day, 2 hours and 30 minutes, while "P1Y" gives zero. If a letter
            // repeats, its later value overwrites the earlier one.
            return new TimeSpan(days, hour, min, sec, millisec);
        }
        public static string BuildFieldName(string t)
        {
            // Shortens each word after its first letter by way of TextCut.
            return BuildFieldName(t, true);
        }
        /// <summary>
        /// Составляет javascript имя из слова
        /// </summary>
        /// <param name="t">Текст</param>
        /// <returns>Имя</returns>
        public static string BuildFieldName(string t, bool cut)
        {
            if (string.IsNullOrEmpty(t))
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            // The numero sign is in FIELD_CHARS_EXCIDE, so it is first replaced by a Russian word
            // to keep it as letters rather than lose it as a word break.
            t = t.Replace("№", "Номер");
            t = t.Trim();
            // Excluded characters become spaces and so split words; runs of spaces are then
            // collapsed to one.
            t = ReplaceChars(t, FIELD_CHARS_EXCIDE, SPACE_CHAR);
            while (t.Contains(DOUBLE_SPACE))
            {
                t = t.Replace(DOUBLE_SPACE, SPACE);
            }
            foreach (string s in t.Split(SPACE_CHAR))
            {
                if (s.Length == 0)
                {
                    continue;
                }
                // Each word contributes its first letter upper-cased, then the rest as it is or
                // cut, with dots removed because TextCut marks cuts with '.'.
                sb.Append(s.ToUpper()[0]);
                if (s.Length > 1)
                {
                    string tmp = s.Substring(1);
                    if (cut)
                    {
                        // "quantity" has rest "uantity", which TextCut shortens to "uan.", giving
                        // "Quan" once the dot is removed. With cut false, "order total" gives
                        // "OrderTotal".
                        tmp = TextCut(tmp, 2);
                    }
                    sb.Append(tmp.Replace(".", ""));
                }
            }
            if (sb.Length > 0)
            {
                // A leading digit gets an "F" prefix, so with cut false "2 items" gives "F2Items".
                if (sb[0] >= '0' && sb[0] <= '9')
                {
                    sb.Insert(0, "F");
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Исправаляет имя для злоуказивших пользователей
        /// </summary>
        /// <param name="t">Тема страницы</param>
        /// <returns>Имя поля</returns>
        public static string CorrectFieldName(string t)
        {
            if (string.IsNullOrEmpty(t))
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            t = t.Replace("№", "Номер");
            t = t.Trim();
            // Splits on plain spaces only; inside each word the excluded characters become '_'
            // rather than word breaks.
            foreach (string s in t.Split(' '))
            {
                if (s.Length == 0)
                {
                    continue;
                }
                string tmp = ReplaceChars(s, FIELD_CHARS_EXCIDE, '_');
                if (sb.Length > 0)
                {
                    // Words after the first go through StartUpper, while the first word keeps its
                    // case. "2 big ITEMS" gives "2BigItems", and the leading digit then makes it
                    // "F2BigItems".
                    tmp = StartUpper(tmp);
                }
                sb.Append(tmp);
            }
            if (sb.Length > 0)
            {
                if (char.IsDigit(sb[0]))
                {
                    sb.Insert(0, "F");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Обрезает текст до согласной
        /// </summary>
        /// <param name="text">Текст</param>
        /// <param name="maxLength">Длина</param>
        /// <returns>Текст</returns>
        public static string TextTrim(string text, int maxLength)
        {
            // Text shorter than maxLength is returned unchanged; text of exactly maxLength still
            // goes through the cut.
            if (text.Length < maxLength)
            {
                return text;
            }
            int pos = -1;
            text = text.Substring(0, maxLength);
            // Scans backward from the last kept character down to index 1 for a letter in
            // CONSONANTS_CHARS, ignoring case; index 0 is never tested.
            for (int l = text.Length - 1; l > 0; l--)
            {
                if (CONSONANTS_CHARS.IndexOf(text[l].ToString(), StringComparison.OrdinalIgnoreCase) > -1)
                {
                    pos = l;
                }
                if (pos > 0)
                {
                    break;
                }
            }
            // Keeps text up to and including that consonant and adds '.'; with none found all
            // maxLength characters are kept. ("Areas", 4) cuts to "Area", finds 'r' at index 1 and
            // returns "Ar.".
            int n = pos == -1 ? maxLength : pos + 1;
            return text.Substring(0, n) + ".";
        }
        /// <summary>
        /// Обрезает текст
        /// </summary>
        /// <param name="text">Текст</param>
        /// <param name="max">Размер</param>
        /// <returns>Текст</returns>
        public static string TextCut(string text, int max)
        {
            // Null, and text shorter than max + 2, come back unchanged; with max 2 that is any
            // text under 4 characters.
            if (text == null || text.Length < max + 2)
            {
                return text;
            }
            // Delimiters become line breaks and repeated breaks collapse, so each line is one
            // word-like segment.
            text = ReplaceChars(text, TEXT_CUT_DELIMETERS, NEW_LINE_CHAR).Trim();
            while (text.Contains(DOUBLE_NEW_LINE))
            {
                text = text.Replace(DOUBLE_NEW_LINE, NEW_LINE_CHAR.ToString());
            }
            StringBuilder result = new StringBuilder();
            int max_leght = max;
            int sum = 0;
            string[] array = text.Split('\n');
            foreach (string t in array)
            {
                // A segment shorter than max + 2 + sum is kept whole and followed by a space.
                if (t.Length < max + 2 + sum)
                {
                    result.Append(t);
                    result.Append(' ');
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    char last = ' ';
                    //обрезаем стандартно и, без дорезки до согласной, если следующий символ не согласный
                    foreach (char ch in t.ToCharArray())
                    {
                        // Otherwise characters are copied until more than max are kept and the
                        // last one copied is a consonant. last is upper-cased because
                        // CONSONANTS_CHARS lists only capitals.
                        if (sb.Length > max && CONSONANTS_CHARS.IndexOf(last) > -1)
                        {
                            break;
                        }
                        sb.Append(ch);
                        last = char.ToUpper(ch);
                    }
                    result.Append(sb.ToString());
                    // A cut segment gets '.' and a segment copied in full gets a space.
                    // TextCut("uantity", 2) keeps "uan", stops at 't' because the 'n' before it is
                    // a consonant, and returns "uan.".
                    if (!t.EndsWith(SPACE, StringComparison.Ordinal) && t.Length > 0)
                    {
                        if (sb.Length < t.Length)
                        {
                            result.Append('.');
                        }
                        else
                        {
                            result.Append(' ');
                        }
                    }
                }
                // max_leght equals max, so sum becomes max times (1 minus the segment count). That
                // is 0 for one segment; with max 2 and three segments it is -4, making the
                // keep-whole limit 0 so each later segment goes through the cutting branch.
                sum = max_leght - max * text.Split('\n').Length;
            }
            return result.ToString().Trim();
        }
        public static Color InvertColor(Color colorIn)
        {
            // Inverts each RGB channel and keeps alpha, so (10, 20, 30) becomes (245, 235, 225).
            return Color.FromArgb(colorIn.A, (255 - colorIn.R), (255 - colorIn.G), (255 - colorIn.B));
        }
        public static string ByteSizeToString(decimal p)
        {
            // Divides by 1024 and steps to the next ByteSize member while the value exceeds 1023.
            // The output has up to two decimals in the current culture, a space, then the member's
            // name, so 1536 gives 1.5 and the member one above ByteSize.b.
            ByteSize d = ByteSize.b;
            while (p > 1023)
            {
                p /= 1024;
                d += 1;
            }
            return p.ToString("0.## ") + d;
        }
        public static string TimeSpanToString(TimeSpan ts)
        {
            StringBuilder sb = new StringBuilder();
            //меньше милисекунды
            if (ts.TotalMilliseconds < 1D)
            {
                // Below 1 ms the text is "0 мс". Milliseconds is then 0, so the next branch adds
                // nothing, and negative spans end the same way.
                sb.Append("0 мс ");
            }
            //меньше секунды
            if (ts.TotalSeconds < 1D)
            {
                // Under a second only the millisecond part is shown, so 250 ms gives "250 мс".
                if (ts.Milliseconds > 0)
                {
                    sb.Append(ts.Milliseconds);
                    sb.Append(" мс ");
                }
            }
            else
            {
                // Each larger bucket shows the whole units of its size plus the next smaller part,
                // so 90 seconds gives "1 м 30 с".
                if (ts.TotalMinutes < 1D)
                {
                    //меньше минуты
                    string r = GetTimeSpanSecondsString(ts);
                    sb.Append(r);
                }
                else
                {
                    //меньше часа
                    if (ts.TotalHours < 1D)
                    {
                        string r = GetTimeSpanMinutesString(ts);
                        sb.Append(r);
                    }
                    else
                    {
                        //меньше дня
                        if (ts.TotalDays < 1D)
                        {
                            string r = GetTimeSpanHoursString(ts);
                            sb.Append(r);
                        }
                        else
                        {
                            //меньше недели
                            if (ts.TotalDays < 8D)
                            {
                                // From 1 up to 8 days the text gives days and hours; 8 to 30 days
                                // gives weeks and days; 31 to 364 gives 30-day months and days;
                                // from 365 on, years and 30-day months.
                                string r = GetTimeSpanDaysString(ts);
                                sb.Append(r);
                            }
                            else
                            {
                                //меньше месяца
                                if (ts.TotalDays < 31D)
                                {
                                    sb.Append(GetTimeSpanWeeksString(ts));
                                }
                                else
                                {
                                    //меньше года
                                    if (ts.TotalDays < 365D)
                                    {
                                        sb.Append(GetTimeSpanMonthsString(ts));
                                    }
                                    else
                                    {
                                        //больше года
                                        sb.Append(GetTimeSpanYearsString(ts));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Trim drops the trailing spaces that some parts leave.
            return sb.ToString().Trim();
        }

        static string GetTimeSpanSecondsString(TimeSpan timeSpan)
        {
            // Milliseconds is always below 1000, so lms equals it. It is shown with three digits,
            // so 1.05 s gives "1 с 050 мс", and it is omitted when 0.
            int lms = (timeSpan.Milliseconds - timeSpan.Milliseconds / 1000 * 1000);
            string str = lms > 0 ? lms.ToString("000") + " мс" : string.Empty;
            return timeSpan.Seconds + " с " + str;
        }
        static string GetTimeSpanMinutesString(TimeSpan timeSpan)
        {
            // The same pattern one level up: seconds shown with two digits, so 65 s gives "1 м 05
            // с".
            int ls = (timeSpan.Seconds - timeSpan.Seconds / 60 * 60);
            string str = ls > 0 ? ls.ToString("00") + " с" : string.Empty;
            return timeSpan.Minutes + " м " + str;
        }
        static string GetTimeSpanHoursString(TimeSpan timeSpan)
        {
            int lm = (timeSpan.Minutes - timeSpan.Minutes / 60 * 60);
            string str = lm > 0 ? lm.ToString("00") + " м" : string.Empty;
            return timeSpan.Hours + " ч " + str;
        }
        static string GetTimeSpanDaysString(TimeSpan timeSpan)
        {
            // Hours shown with two digits, so 2 days 3 hours gives "2 д 03 ч".
            int lh = (timeSpan.Hours - timeSpan.Hours / 24 * 24);
            string str = lh > 0 ? lh.ToString("00") + " ч" : string.Empty;
            return timeSpan.Days + " д " + str;
        }
        static string GetTimeSpanWeeksString(TimeSpan timeSpan)
        {
            // 10 days gives 1 week and 3 days, "1 нед 3 д".
            int weeks = timeSpan.Days / 7;
            int days = (timeSpan.Days - weeks * 7);
            string ds = days > 0 ? " " + days + " д" : string.Empty;
            return weeks + " нед" + ds;
        }
        static string GetTimeSpanMonthsString(TimeSpan timeSpan)
        {
            // Months count 30 days each from TotalDays, so 45 days gives "1 мес 15 д".
            int month = (int)timeSpan.TotalDays / 30;
            int days = ((int)timeSpan.TotalDays - month * 30);
            string ds = days > 0 ? " " + days + " д" : string.Empty;
            return month + " мес" + ds;
        }
        static string GetTimeSpanYearsString(TimeSpan timeSpan)
        {
            // 400 days gives 1 year and (400 - 365) / 30 = 1 month, "1 г 1 мес"; leftover days are
            // not shown.
            int years = ((int)timeSpan.TotalDays / 365);
            int month = ((int)timeSpan.TotalDays - years * 365) / 30;
            string ms = month > 0 ? " " + month + " мес" : string.Empty;
            return years + " г" + ms;
        }

        public static string StringToRight(string str, int size)
        {
            // A size below 1 returns the input untouched, not even trimmed.
            if (size < 1)
            {
                return str;
            }
            str = str.Trim();
            StringBuilder sb = new StringBuilder();
            // Takes the last size characters of the trimmed text, padding on the left with spaces
            // when it is shorter: ("abc", 5) gives "  abc", ("abcdef", 3) gives "def".
            for (int n = str.Length - size; n < str.Length; n++)
            {
                if (n < 0)
                {
                    sb.Append(' ');
                }
                else
                {
                    sb.Append(str[n]);
                }
            }
            return sb.ToString();
        }

        public static string StringToLeft(string str, int size)
        {
            if (size < 1)
            {
                return str;
            }
            str = str.Trim();
            StringBuilder sb = new StringBuilder();
            // Left-aligned counterpart: ("abc", 5) gives "abc  ", ("abcdef", 3) gives "abc".
            for (int n = 0; n < size; n++)
            {
                if (n >= str.Length)
                {
                    sb.Append(' ');
                }
                else
                {
                    sb.Append(str[n]);
                }
            }
            return sb.ToString();
        }

        public static string GetMonthYearText(DateTime dt)
        {
            // "Y" is the culture's year-month pattern; " г." is added only when that text does not
            // already end with "г.".
            string s = dt.ToString("Y");
            if (!s.EndsWith("г."))
            {
                s += " г.";
            }
            return s;
        }
        public static string CompressPackMask(DateTime from, DateTime to)
        {
            // Starts at stage 0 with current set to from.
            return CompressPackMask(from, to, from, 0);
        }
        private static string CompressPackMask(DateTime from, DateTime to, DateTime current, int stage)
        {
            // Builds a ';'-separated list of masks covering from through to: "yyyy*" for a whole
            // year, "yyyy-MM*" for a whole month, "yyyy-MM-dd*" for a single day. Stage 0 walks
            // years, 1 months and 2 days.
            string res = "";
            StringBuilder sb = new StringBuilder();
            switch (stage)
            {
                case 0:
                    //год
                    for (int y = from.Year; y <= to.Year; y++)
                    {
                        // res still holds the previous year's result here, so ';' is added only
                        // after a non-empty earlier part.
                        if (sb.Length > 0 && res.Length > 0)
                        {
                            sb.Append(';');
                        }
                        res = CompressPackMask(from, to, new DateTime(y, 1, 1, 0, 0, 0), stage + 1);
                        sb.Append(res);
                    }
                    break;
                case 1:
                    // A year is whole when its 1 January is on or after from and its 31 December
                    // is on or before to; otherwise each month is tried.
                    if (current >= from && new DateTime(current.Year, 12, 31, 0, 0, 0) <= to)
                    {
                        sb.Append(current.ToString("yyyy*"));
                    }
                    else
                    {
                        //месяц
                        for (int m = 1; m <= 12; m++)
                        {
                            res = CompressPackMask(from, to, new DateTime(current.Year, m, 1, 0, 0, 0), stage + 1);
                            // Months with no days in range return empty and add no separator.
                            if (sb.Length > 0 && res.Length > 0)
                            {
                                sb.Append(';');
                            }
                            sb.Append(res);
                        }
                    }
                    break;
                case 2:
                    int days = DateTime.DaysInMonth(current.Year, current.Month);
                    // The same test per month against its last day; a partial month lists each of
                    // its days that falls in range. A range from the 30th of November to the 31st
                    // of the next January gives a day mask for the 30th, then month masks for
                    // December and January.
                    if (current >= from && new DateTime(current.Year, current.Month, days, 0, 0, 0) <= to)
                    {
                        sb.Append(current.ToString("yyyy-MM*"));
                    }
                    else
                    {
                        //месяц
                        for (int d = 1; d <= days; d++)
                        {
                            DateTime cd = new DateTime(current.Year, current.Month, d, 0, 0, 0);
                            if (cd >= from && cd <= to)
                            {
                                if (sb.Length > 0)
                                {
                                    sb.Append(';');
                                }
                                sb.Append(cd.ToString("yyyy-MM-dd*"));
                            }
                        }
                    }
                    break;
            }
            return sb.ToString();
        }
        public static bool StringToBool(string boolStr, bool def)
        {
            bool ret;
            // bool.TryParse accepts only "true" or "false" in any letter case, with surrounding
            // white space; anything else, null included, gives def.
            if (bool.TryParse(boolStr, out ret))
            {
                return ret;
            }
            return def;
        }
        public static bool StringToBool(string boolStr)
        {
            return StringToBool(boolStr, false);
        }
        public static float StringToFloat(string floatStr, float def)
        {
            float ret;
            // Parsed with the current culture, so the decimal separator depends on it; failure
            // gives def.
            if (float.TryParse(floatStr, out ret))
            {
                return ret;
            }
            return def;
        }
        public static float StringToFloat(string floatStr)
        {
            return StringToFloat(floatStr, 0);
        }
        public static DateTime StringToDateTime(string dateStr, DateTime def)
        {
            // Null returns def; other text is parsed with the current culture.
            if (dateStr == null)
            {
                return def;
            }
            DateTime ret;
            if (DateTime.TryParse(dateStr, out ret))
            {
                return ret;
            }
            return def;
        }
        public static DateTime StringToDateTime(string s)
        {
            // DateTime.MinValue is the fallback for text that is not a date.
            return StringToDateTime(s, DateTime.MinValue);
        }
        public static int StringToInt(string intStr, int def)
        {
            int ret;
            if (int.TryParse(intStr, out ret))
            {
                return ret;
            }
            return def;
        }
        public static int StringToInt(string s)
        {
            return StringToInt(s, 0);
        }
        public static string StringJoin(string[] list, string delimeter)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < list.Length; i++)
            {
                string s = list[i];
                // Null, empty and whitespace-only entries are skipped, so no doubled delimiters
                // appear; the array itself must not be null.
                if (string.IsNullOrWhiteSpace(s))
                {
                    continue;
                }
                if (sb.Length > 0)
                {
                    sb.Append(delimeter);
                }
                sb.Append(s);
            }
            return sb.ToString();
        }
        public static string StringDateToQuart(string date_text)
        {
            // Expects text beginning with a year and month, as in "yyyy-MM"; anything under 7
            // characters gives empty.
            if (date_text == null || date_text.Length < 7)
            {
                return string.Empty;
            }
            date_text = date_text.ToUpper();
            // A 7-character string with 'Q' at index 5 is already a quarter and comes back
            // upper-cased.
            if (date_text.Length == 7 && date_text.IndexOf('Q') == 5)
            { // 2012-Q1
                return date_text;
            }
            int q;
            if (!int.TryParse(date_text.Substring(5, 2), out q))
            {
                return string.Empty;
            }
            // Month 08 gives (8 - 1) / 3 + 1 = 3, so the result is the first four characters
            // followed by "-Q3".
            q = (q - 1) / 3 + 1;
            return date_text.Substring(0, 4) + "-Q" + q.ToString();
        }
        public static string StringDateToYear(string date_text)
        {
            if (date_text == null || date_text.Length < 4)
            {
                return string.Empty;
            }
            // The first four characters, with no check that they are digits.
            return date_text.Substring(0, 4);
        }
        public static string StringDateToDay(string date_text)
        {
            if (date_text == null || date_text.Length < 10)
            {
                return string.Empty;
            }
            DateTime dt;
            // The whole string must parse as a date, but only its first 10 characters are
            // returned.
            if (DateTime.TryParse(date_text, out dt))
            {
                return date_text.Substring(0, 10);
            }
            return string.Empty;
        }
        public static string StringDateToMonth(string date_text)
        {
            if (date_text == null || date_text.Length < 7)
            {
                return string.Empty;
            }
            int foo;
            // Only the two month characters are checked as a number; the first 7 characters are
            // returned.
            if (int.TryParse(date_text.Substring(5, 2), out foo))
            {
                return date_text.Substring(0, 7);
            }
            return string.Empty;
        }
        public static int ExtractInt(string str, int start, int len)
        {
            // Returns -1 for null input, a range past the end or a non-integer; a substring that
            // reads "-1" also gives -1.
            if (str == null || str.Length < start + len)
            {
                return -1;
            }
            int ret;
            if (int.TryParse(str.Substring(start, len), out ret))
            {
                return ret;
            }
            return -1;
        }
        public static bool IsDelimeter(char ch)
        {
            return TEXT_CHARS_DELIMETR.Contains(ch);
        }
        /// <summary>
        /// Применяет правило разделения слов в тескте
        /// </summary>
        /// <param name="str">Текст</param>
        /// <returns>Исправленный текст</returns>
        public static string StartUpper(string str)
        {
            if (String.IsNullOrEmpty(str))
            {
                return String.Empty;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                // The first character is upper-cased and the rest lower-cased, so "hELLO" gives
                // "Hello".
                char c = sb.Length > 0 ? Char.ToLower(str[i]) : Char.ToUpper(str[i]);
                sb.Append(c);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Кстановлены ли во вложеннных ошибках критические
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <returns>Результат</returns>
        public static bool External(Exception ex)
        {
            // True when this exception or any inner one is an ExternalException or a subclass of
            // it; null ends the recursion with false.
            return ex != null && (ex is ExternalException || External(ex.InnerException));
        }
        public static string FormatText(string text, char delimeter)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            StringBuilder res = new StringBuilder();
            // Two passes: the first records, per column index, the widest cell over all rows; the
            // second pads every cell to that width plus one space.
            Dictionary<int, int> lengths = new Dictionary<int, int>();
            string[] rows = text.Split('\n');
            foreach (string row in rows)
            {
                int i = 0;
                foreach (string s in row.Split(delimeter))
                {
                    if (!lengths.ContainsKey(i))
                    {
                        lengths.Add(i, s.Length);
                    }
                    else
                    {
                        if (lengths[i] < s.Length)
                        {
                            lengths[i] = s.Length;
                        }
                    }
                    i++;
                }
            }
            foreach (string row in rows)
            {
                if (res.Length > 0)
                {
                    res.Append('\n');
                }
                int i = 0;
                StringBuilder rsb = new StringBuilder();
                foreach (string s in row.Split(delimeter))
                {
                    rsb.Append(s);
                    // With ';', "a;bb\nccc;d" gives widths 3 and 2 and rows "a   bb " and "ccc d
                    // ". Rows split only on '\n', so a '\r' stays in the last cell and counts
                    // toward its width.
                    rsb.Append(new string(' ', lengths[i] - s.Length + 1));
                    i++;
                }
                res.Append(rsb);
            }
            return res.ToString();
        }
        public static string GetDayVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return "*.*.*.*";
            }
            string[] vs = version.Split('.');
            if (vs.Length != 4)
            {
                return "*.*.*.*";
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 3; i++)
            {
                sb.Append(vs[i]);
                sb.Append('.');
            }
            sb.Append('*');
            return sb.ToString();
        }
        public static Color PercentToColor(float value, Color from, Color to)
        {
            // value is clamped to 0 through 1, with NaN treated as 0.
            if (Single.IsNaN(value) || value < 0)
            {
                value = 0;
            }
            if (value > 1)
            {
                value = 1;
            }
            // Channels that rise toward to use value^0.2 and move early; falling or equal channels
            // use value^5 and move late. At 0.5 from (255, 0, 0) to (0, 255, 0), red is 255 - 255
            // x 0.03125, about 247, and green 255 x 0.871, about 222, giving (247, 222, 0).
            float div_one = (float)Math.Pow(value, 5);
            float div_two = (float)Math.Pow(value, 0.2f);
            float div_r = to.R > from.R ? div_two : div_one;
            float div_g = to.G > from.G ? div_two : div_one;
            float div_b = to.B > from.B ? div_two : div_one;

            float r = from.R + ((to.R - from.R) * div_r);
            float g = from.G + ((to.G - from.G) * div_g);
            float b = from.B + ((to.B - from.B) * div_b);

            // The three-argument FromArgb gives full opacity whatever the alpha of from and to.
            return Color.FromArgb((int)r, (int)g, (int)b);
        }
        public static string TranslitRus2Lat(string str)
        {
            // The local lower holds the upper-case form of the alphabet, index for index with
            // RUS_LOWER_CHARS.
            string lower = RUS_LOWER_CHARS.ToUpper();
            StringBuilder res = new StringBuilder();
            foreach (char ch in str)
            {
                int i = RUS_LOWER_CHARS.IndexOf(ch);
                if (i > -1)
                {
                    res.Append(TRANSLIT_ARRAY[i]);
                    continue;
                }
                i = lower.IndexOf(ch);
                if (i > -1)
                {
                    string tr = TRANSLIT_ARRAY[i];
                    // Upper-case letters take the same spelling with its first letter capitalized,
                    // so "Щука" gives "Shchuka"; characters outside the alphabet pass through.
                    res.Append(StartUpper(tr));
                    continue;
                }
                res.Append(ch);
            }
            return res.ToString();
        }
        public static string CorrectXQueryError(string error, string xq)
        {
            // First removes the query text echoed after "(: XQuery :)".
            error = error.Replace("(: XQuery :)" + xq, string.Empty);
            // Looks for a "- (row,col)" position in the message; without one the message is
            // returned as it is.
            int pos = error.IndexOf("- (");
            if (pos < 0)
            {
                return error;
            }
            string number = error.Substring(pos + 3);
            // Takes the text between "- (" and the next ')' and goes on only when it holds exactly
            // two comma-separated parts.
            number = number.Substring(0, number.IndexOf(')'));
            string[] numbers = number.Split(',');
            if (numbers.Length == 2)
            {
                int row;
                int.TryParse(numbers[0], out row);
                int col;
                int.TryParse(numbers[1], out col);
                numbers = xq.Split('\n');
                if (row != 0 || col != 0)
                {
                    // row is 1-based, so a position of (3,10) inspects the third line of xq.
                    if (numbers.Length > row - 1)
                    {
                        string xp = numbers[row - 1];
                        if (xp.Length > 0)
                        {
                            int ai = xp.IndexOf("attribute");
                            // Text after the 9-character word "attribute" is the expression; its
                            // part after "/(" up to ")[" becomes the path shown in bold, and its
                            // part before any '{' is shown as the expression.
                            string orig = ai < 0 ? string.Empty : xp.Substring(ai + 9);
                            string xpath = string.Empty;
                            if (orig.Length > 0)
                            {
                                xpath = orig.Substring(orig.IndexOf("/(") + 2);
                                int bs = orig.IndexOf('{');
                                if (bs > 0)
                                {
                                    orig = orig.Substring(0, bs).Trim();
                                }
                                if (orig.Length > 0)
                                {
                                    orig = "в выражении:\n" + orig;
                                }
                            }
                            if (xpath.Length > 0)
                            {
                                if (xpath.IndexOf(")[") > 0)
                                {
                                    xpath = xpath.Substring(0, xpath.IndexOf(")[")).Trim();
                                }
                            }
                            if (xpath.Length > 0)
                            {
                                if (orig.Length > 0)
                                {
                                    orig += " = <b>" + xpath + "</b>";
                                }
                                else
                                {
                                    orig += "в выражении <b>" + xpath + "</b>";
                                }
                            }
                            if (orig.Length > 0)
                            {
                                // The built hint goes on its own line in front of the message; the
                                // result mixes plain newlines and HTML bold tags.
                                error = orig + "\n" + error;
                            }
                        }
                    }
                }
            }
            return error;
        }
        /// <summary>
        /// Отрезает часть строки после определенного символа
        /// </summary>
        /// <param name="label">Текст</param>
        /// <returns>Чистанная стока</returns>
        public static string ClearLabel(string label)
        {
            if (string.IsNullOrEmpty(label))
            {
                return string.Empty;
            }
            // For '(', '[' and '{' in turn, a bracket found after the start cuts the label before
            // the character that precedes it, usually a space: "Name (x)" gives "Name". A bracket
            // at index 0 is left alone.
            for (int i = 0; i < BRACKETS_CHARS.Length; i++)
            {
                int pos = label.IndexOf(BRACKETS_CHARS[i]);
                if (pos > 0)
                {
                    label = label.Remove(pos - 1);
                }
            }
            return label;
        }
        public static int GetShortVersion(string version)
        {
            string[] vers = version.Split('.');
            int ver;
            if (vers.Length > 2 && int.TryParse(vers[2], out ver))
            {
                return ver;
            }
            else if (vers.Length == 1 && int.TryParse(version, out ver))
            {
                return ver;
            }
            return 0;
        }


        public static DateTime GetPackBeginDate(string pack)
        {
            // Reads the first ';'-separated mask. Only a parsed year of 0 returns MinValue here; a
            // short or non-numeric year gives 2000 instead.
            int year = GetPackFirstYear(pack);
            if (year == 0)
            {
                return DateTime.MinValue;
            }
            int month = GetPackFirstMonth(pack);
            int day = GetPackFirstDay(pack);
            // Month and day are not range-checked beforehand, so the constructor may throw, which
            // maps to MinValue.
            try
            {
                return new DateTime(year, month, day);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
        public static DateTime GetPackEndDate(string pack)
        {
            // The end date comes from the last mask; a year of 0 or an invalid date gives the
            // current time.
            int year = GetPackLastYear(pack);
            if (year == 0)
            {
                return DateTime.Now;
            }
            int month = GetPackLastMonth(pack);
            int day = GetPackLastDay(pack);
            try
            {
                return new DateTime(year, month, day);
            }
            catch
            {
                return DateTime.Now;
            }
        }
        /// <summary>
        /// The day comes from characters 8 and 9 when it fits the month; otherwise the month's last
        /// day is used, so a year, month, quarter or half-year mask ends on its final day.
        /// </summary>
        private static int GetPackLastDay(string pack)
        {
            string[] packs = pack.Split(';');
            if (packs.Length > 0)
            {
                string l = packs[packs.Length - 1];
                int year = GetPackLastYear(pack);
                int day;
                int month = GetPackLastMonth(pack);
                int days = DateTime.DaysInMonth(year, month);
                if (l.Length >= 10 && int.TryParse(l.Substring(8, 2), out day) && day <= days)
                {
                    return day;
                }
                return days;
            }
            return 1;
        }
        private static int GetPackLastMonth(string pack)
        {
            string[] packs = pack.Split(';');
            if (packs.Length > 0)
            {
                string l = packs[packs.Length - 1];
                if (l.Length >= 7)
                {
                    // Quarter form has 'Q' and a digit n at index 6, ending in month n x 3 (Q3
                    // gives 9); half-year form has 'P' and ends in month n x 6. Otherwise
                    // characters 5 and 6 give the month, and 12 when nothing can be read.
                    int month = 0;
                    //квартал
                    if (l.IndexOf('Q') >= 0)
                    {
                        if (int.TryParse(l[6].ToString(), out month))
                        {
                            if (month < 5)
                            {
                                return month * 3;
                            }
                        }
                    }
                    //полугодие
                    if (l.IndexOf('P') >= 0)
                    {
                        if (int.TryParse(l[6].ToString(), out month))
                        {
                            if (month < 3)
                            {
                                return month * 6;
                            }
                        }
                    }
                    if (int.TryParse(l.Substring(5, 2), out month))
                    {
                        return month;
                    }
                }
            }
            return 12;
        }
        private static int GetPackLastYear(string pack)
        {
            string[] packs = pack.Split(';');
            if (packs.Length > 0)
            {
                string l = packs[packs.Length - 1];
                // A last mask shorter than four characters, or a non-numeric year, gives the
                // current year.
                if (l.Length < 4)
                {
                    return DateTime.Now.Year;
                }
                int year;
                if (int.TryParse(l.Substring(0, 4), out year))
                {
                    return year;
                }
            }
            return DateTime.Now.Year;
        }
        private static int GetPackFirstDay(string pack)
        {
            string[] packs = pack.Split(';');
            if (packs.Length > 0)
            {
                string l = packs[0];
                int day;
                // Characters 8 and 9 of the first mask are the day, else 1.
                if (l.Length >= 10 && int.TryParse(l.Substring(8, 2), out day))
                {
                    return day;
                }
            }
            return 1;
        }
        private static int GetPackFirstMonth(string pack)
        {
            string[] packs = pack.Split(';');
            if (packs.Length > 0)
            {
                string f = packs[0];
                if (f.Length >= 7)
                {
                    // A quarter n begins in month (n - 1) x 3 + 1 (Q2 gives 4) and a half-year in
                    // (n - 1) x 6 + 1 (P2 gives 7); else characters 5 and 6 are the month, else 1.
                    // A pack whose first mask ends "-Q2" and last ends "-Q3" spans day 1 of month
                    // 4 through day 30 of month 9.
                    int month = 0;
                    //квартал
                    if (f.IndexOf('Q') >= 0)
                    {
                        if (int.TryParse(f[6].ToString(), out month))
                        {
                            if (month < 5)
                            {
                                return (month - 1) * 3 + 1;
                            }
                        }
                    }
                    //полугодие
                    if (f.IndexOf('P') >= 0)
                    {
                        if (int.TryParse(f[6].ToString(), out month))
                        {
                            if (month < 3)
                            {
                                return (month - 1) * 6 + 1;
                            }
                        }
                    }

                    if (int.TryParse(f.Substring(5, 2), out month))
                    {
                        return month;
                    }
                }
            }
            return 1;
        }
        private static int GetPackFirstYear(string pack)
        {
            string[] packs = pack.Split(';');
            if (packs.Length > 0)
            {
                string f = packs[0];
                // A first mask shorter than four characters, or with a non-numeric year, gives
                // 2000.
                if (f.Length < 4)
                {
                    return 2000;
                }
                int year;
                if (int.TryParse(f.Substring(0, 4), out year))
                {
                    return year;
                }
            }
            return 2000;
        }

        public static string GenerateOID()
        {
            try
            {
                StringBuilder num = new StringBuilder();
                for (int i = 0; i < 15; i++)
                {
                    // Random.Next excludes its upper bound, so each of the 15 characters has a
                    // digit code from 48 up to 56.
                    int m = random.Next(48, 57);
                    num.Append((char)m);
                }
                return num.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }
        public static string ToUniversalTime(DateTime dateTime)
        {
            return ToUniversalTime(dateTime, false);
        }
        public static string ToUniversalTime(DateTime dateTime, bool withMs)
        {
            // The "s" format has no zone. UTC values get "Z"; Local and Unspecified values get the
            // local offset, such as "+03:00". Milliseconds are appended as three digits, so 5 ms
            // gives ".005".
            string result = dateTime.ToString("s");
            // Zero milliseconds produce no fraction even when withMs is true.
            if (withMs && dateTime.Millisecond != 0)
            {
                result += "." + dateTime.Millisecond.ToString("000");
            }
            if (dateTime.Kind == DateTimeKind.Utc)
            {
                return result + "Z";
            }
            return result + dateTime.ToString("zzz");
        }
        public static string ObjectToString(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            // The order of tests matters: strings, booleans, ints and TimeSpans use their plain
            // ToString.
            if (value is string || value is bool || value is int || value is TimeSpan)
            {
                return value.ToString();
            }
            if (value is Decimal || value is float || value is double)
            {
                // Fractional numbers use the current culture's ToString with commas turned into
                // dots, so 1,5 under a comma culture becomes "1.5".
                return value.ToString().Replace(',', '.');
            }
            else if (value is DateTime)
            {
                // Dates go through ToUniversalTime without milliseconds.
                return ToUniversalTime((DateTime)value);
            }
            else if (value is Font)
            {
                // Fonts, colors, keys, points and rectangles use the string form of their type
                // converters.
                FontConverter fc = new FontConverter();
                return fc.ConvertToString(value);
            }
            else if (value is Color)
            {
                ColorConverter cc = new ColorConverter();
                return cc.ConvertToString(value);
            }
            else if (value is Keys)
            {
                KeysConverter sc = new KeysConverter();
                return sc.ConvertToString(value);
            }
            else if (value is Point)
            {
                PointConverter pc = new PointConverter();
                return pc.ConvertToString(value);
            }
            else if (value is Rectangle)
            {
                RectangleConverter rc = new RectangleConverter();
                return rc.ConvertToString(value);
            }
            else if (value is IItem)
            {
                // IItem values are written as their ItemKey.
                return (value as IItem).ItemKey;
            }
            else if (value is Control)
            {
                // Controls are written as the full type name, a dot and the control's Name.
                return value.GetType()?.ToString() + "." + (value as Control).Name;
            }
            // Any other value falls back to ToString.
            return value.ToString();
        }
        public static string FileSizeToString(decimal fileSize)
        {
            ByteSize d = ByteSize.b;
            // Decimal steps of 1000 while the value is above 999. Plain bytes get no decimals and
            // larger units two, so 999 gives "999 b" and 1500 gives 1.50 with the member above
            // ByteSize.b.
            while (fileSize > 999)
            {
                fileSize /= 1000;
                d += 1;
            }
            return fileSize.ToString((int)d == 0 ? "0 " : "0.00 ") + d;
        }
        public static string XmlEncode(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return string.Empty;
            }
            // "a<b & c" gives "a&lt;b &amp; c".
            int length = _xmlSpecialChars.GetLength(0);
            // Each hit is checked against the entity table before anything is replaced, so text
            // such as "a &amp; b" keeps its existing entity rather than being escaped twice.
            for (int p = xml.IndexOf('&', 0); p >= 0; p = xml.IndexOf('&', p + 1))
            {
                bool replace = true;
                for (int i = 0; i < length; i++)
                {
                    int len = _xmlSpecialChars[i, 1].Length;
                    // The length check keeps the IndexOf range inside the string when p is near
                    // its end.
                    if (p + len <= xml.Length)
                    {
                        string s = _xmlSpecialChars[i, 1];
                        // The ampersand at p is left as it is when the text at p already begins
                        // one of the five entities. Otherwise only the '&' at p is escaped, and
                        // the loop carries on from p + 1.
                        if (xml.IndexOf(s, p, len, StringComparison.Ordinal) >= 0)
                        {
                            replace = false;
                            break;
                        }
                    }
                }
                if (replace)
                {
                    // Row 0 is "&amp;", so the single '&' becomes five characters; the next search
                    // starts at p + 1, inside the new entity, which holds no other '&'.
                    xml = xml.Remove(p, 1).Insert(p, _xmlSpecialChars[0, 1]);
                }
            }
            // Row 0 ('&') is handled by the loop above and must run before the other rows. Each
            // replacement inserts a new '&', so escaping '&' afterwards would turn "&lt;" into
            // "&amp;lt;".
            for (int i = 1; i < length; i++)
            {
                xml = xml.Replace(_xmlSpecialChars[i, 0], _xmlSpecialChars[i, 1]);
            }
            return xml;
        }
        public static string XmlDecode(string xml)
        {
            // Null and empty input both give an empty string.
            if (string.IsNullOrEmpty(xml))
            {
                return string.Empty;
            }
            // Replaces every entity in table order: &amp;, &lt;, &gt;, &quot;, &apos;.
            for (int i = 0; i < _xmlSpecialChars.GetLength(0); i++)
            {
                xml = xml.Replace(_xmlSpecialChars[i, 1], _xmlSpecialChars[i, 0]);
            }
            return xml;
        }
        public static bool IsOID(string oid)
        {
            //15 цифр от 0 до 9
            if (oid != null)
            {
                // Only the length of 15 and a digit first character are checked; later characters
                // may be anything.
                if (oid.Length == 15)
                {
                    if (oid[0] >= '0' && oid[0] <= '9')
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Убирает из метода его параметры и префиксы
        /// </summary>
        /// <param name="methodName">Строка</param>
        /// <returns>Имя метода</returns>
        public static string DecodeMethodName(string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                // Null or empty gives null, not an empty string.
                return null;
            }
            string ret;
            // Returns the cached result for this exact input.
            if (methodNameMap.TryGetValue(methodName, out ret))
            {
                return ret;
            }
            ret = methodName;
            // Drops everything up to and including the first '[', then cuts at the first ']' and
            // at the first ')': "Item[Refresh]" gives "Refresh", "Refresh)" gives "Refresh".
            int ind = ret.IndexOf('[');
            if (ind > -1)
            {
                ret = ret.Remove(0, ind + 1);
            }
            ind = ret.IndexOf(']');
            if (ind > -1)
            {
                ret = ret.Remove(ind);
            }
            ind = ret.IndexOf(')');
            if (ind > -1)
            {
                ret = ret.Remove(ind);
            }
            // Remove before Add, as in GetEnumValue, so Add cannot throw on a repeated key.
            methodNameMap.Remove(methodName);
            methodNameMap.Add(methodName, ret);
            return ret;
        }
        /// <summary>
        /// Преобразует строку в шрифт
        /// </summary>
        /// <param name="font">Строка</param>
        /// <returns>Шрифт</returns>
        public static Font StringToFont(string font)
        {
            if (string.IsNullOrEmpty(font))
            {
                // Null or empty text gives a new default font.
                return DefaultFont;
            }
            try
            {
                // Commas become dots so a decimal comma in the size reads as a point; after
                // validation, quotes are removed and ';' becomes ',', the separator of the
                // invariant font string, so "Arial; 10pt" is read as "Arial, 10pt".
                font = font.Replace(',', '.');
                if (fontConverter.IsValid(font))
                {
                    font = font.Replace("\"", "").Replace(';', ',');
                    return fontConverter.ConvertFromInvariantString(font) as Font;
                }
            }
            catch
            {
            }
            // Reached for text that fails validation or throws while parsing.
            return DefaultFont;
        }

        public static void AppendPrivatePath(string path)
        {
            // Lower-cased so paths differing only in case count as one; path must not be null.
            string apath = path.ToLower();
            lock (privatePathsSet)
            {
                if (privatePathsSet.Contains(apath))
                {
                    return;
                }
                privatePathsSet.Add(apath);
                // Adds the directory to the application domain's private probing path; the set
                // limits this to one call per path.
                AppDomain.CurrentDomain.AppendPrivatePath(apath);
            }
        }
        public static string GetAppPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return AppPath;
            }
            // A trailing backslash makes forceDirectory treat the whole path as the folder to
            // create rather than as a file name.
            if (!path.EndsWith("\\", StringComparison.Ordinal))
            {
                path += "\\";
            }
            // A relative path lands under AppPath, and Path.Combine returns an absolute path
            // unchanged. "debug" gives AppPath plus "debug\", created if missing.
            path = Path.Combine(AppPath, path);
            return forceDirectory(path);
        }
        public static string forceDirectory(string dirPath)
        {
            FileInfo fi = new FileInfo(dirPath);
            // For a path ending in a separator, FileInfo.Directory is that folder itself; Refresh
            // makes Exists reflect the disk at this moment. The full path is returned with its
            // trailing separator.
            fi.Directory.Refresh();
            if (!fi.Directory.Exists)
            {
                fi.Directory.Create();
            }
            return fi.FullName;
        }
        /// <summary>
        /// Обрезает текст
        /// </summary>
        /// <param name="text">Текст</param>
        /// <param name="max">Длина</param>
        /// <returns>Текст</returns>
        public static string TextLimit(string text, int max)
        {
            // Longer text keeps max characters plus "...", so the result is max + 3 long; text
            // must not be null.
            if (text.Length <= max)
            {
                return text;
            }
            return text.Substring(0, max) + "...";
        }
        public static void WriteToDebugFile(string category, string log)
        {
            // Any exception from the steps below is swallowed, so logging does not throw into the
            // caller.
            try
            {
                // Files go under the debug folder, in a year folder with a month folder inside;
                // the doubled backslash in the format is an escaped literal backslash.
                string subdir = GetAppPath("debug");
                string sdate = DateTime.Today.ToString(@"yyyy\\MM");
                // The category plus ".log", passed through CorrectFileName, is the file name.
                string fileName = CorrectFileName(GetFileNameFromCategory(category));
                string file_dir = Path.Combine(subdir, sdate);
                Directory.CreateDirectory(file_dir);
                string full_name = Path.Combine(file_dir, fileName);
                // Appends when the file exists and creates it otherwise.
                using (StreamWriter sw = new StreamWriter(full_name, File.Exists(full_name)))
                {
                    sw.WriteLine(log);
                    sw.Close();
                }
            }
            catch
            {
            }
        }
        static string GetFileNameFromCategory(string category)
        {
            return category + ".log";
        }

        public static SolidBrush getSolidBrush(Color color)
        {
            SolidBrush br;
            // Brushes are shared and cached for the life of the process, so callers must not
            // dispose them. Color equality also compares how a color was made, so a named color
            // and the same ARGB value get separate brushes.
            if (!_solid_brush_map.TryGetValue(color, out br))
            {
                br = new SolidBrush(color);
                _solid_brush_map.Add(color, br);
            }
            return br;
        }

        public static bool nearCompare(string text, string pattern, float near, Func<char, char, bool> comporator)
        {
            // Both strings are lower-cased first, so the comparer sees lower-case characters.
            String text_ = text.ToLower();
            String pattern_ = pattern.ToLower();
            // Slides pattern across text, starting with it hanging off the left end and ending off
            // the right, and counts matches only at positions inside text; ANY_CHAR in the pattern
            // matches any character there.
            for (int i = -pattern_.Length; i < text_.Length; i++)
            {
                int equals = 0;
                for (int k = 0; k < pattern_.Length; k++)
                {
                    int m = i + k;
                    if (m >= 0 && text_.Length > m)
                    {
                        char tmp = text_[m];
                        char pat = pattern_[k];
                        if (pat == ANY_CHAR || comporator(tmp, pat))
                        {
                            equals++;
                        }
                    }
                }
                // Succeeds at the first offset with at least pattern length x near matches.
                // "hello" against "help" with near 0.75 needs 3, and at offset 0 'h', 'e' and 'l'
                // match, so the result is true.
                if (equals >= pattern_.Length * near)
                {
                    return true;
                }
            }
            return false;
        }
        public static bool nearCompare(string text, string pattern, float near)
        {
            // The default comparer is exact character equality after lower-casing.
            return nearCompare(text, pattern, near, delegate(char a, char b)
            {
                return a == b;
            });
        }

        /// <summary>
        /// Result of SupposeItemId; Error is 0, the default value of the enum.
        /// </summary>
        public enum SupposeItemIdResult
        {
            Error = 0,
            ShortId,
            FullId,
            FullIdWithQualenixLabel
        }
        public static bool isDefineString(string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                return false;
            }
            string test = pattern;
            for (int n = 0; n < test.Length; n++)
            {
                // True when any character differs from ANY_CHAR, so "***" and empty text give
                // false.
                if (test[n] != ANY_CHAR)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Counts the '/' or '\' separated parts of an id after an optional "qualenix:" prefix. Parts
        /// after a ':' count separately. One plain part without the prefix is a short id. One or
        /// more parts of a single kind make a full id. Anything else is Error.
        /// </summary>
        public static SupposeItemIdResult SupposeItemId(string pattern)
        {
            // The 9 characters of "qualenix:" are skipped when present, matched
            // case-insensitively; pattern must not be null.
            bool withQualenixLabel = pattern.StartsWith("qualenix:", StringComparison.CurrentCultureIgnoreCase);
            int count = 0;
            int countDel = 0;
            int prew_pos = withQualenixLabel ? 9 : 0;
            int dot_pos = 0;
            for (int n = prew_pos; n < pattern.Length; n++)
            {
                char ch = pattern[n];
                // The last character also closes a part, so trailing text counts without a
                // separator.
                if (ch == '/' || ch == '\\' || n == pattern.Length - 1)
                {
                    // A boundary at, or one character after, the previous boundary adds no part,
                    // so leading or doubled separators do not count.
                    if (prew_pos == n || prew_pos + 1 == n)
                    {
                        prew_pos = n;
                        continue;
                    }
                    // A part that started before the latest ':' counts in countDel, others in
                    // count.
                    if (prew_pos < dot_pos)
                    {
                        countDel++;
                    }
                    else
                    {
                        count++;
                    }
                    prew_pos = n;
                    continue;
                }
                if (ch == ':')
                {
                    dot_pos = n;
                }
            }
            // "abc" gives ShortId, "abc/def" FullId and "qualenix:abc/def"
            // FullIdWithQualenixLabel, while "x:abc/def" has one part of each kind and gives
            // Error.
            if (count + countDel == 1 && !withQualenixLabel)
            {
                return SupposeItemIdResult.ShortId;
            }
            else if (count * countDel == 0 && count + countDel > 0)
            {
                if (!withQualenixLabel)
                {
                    return SupposeItemIdResult.FullId;
                }
                return SupposeItemIdResult.FullIdWithQualenixLabel;
            }
            return SupposeItemIdResult.Error;
        }
        /// <summary>
        /// Поправляет xQuery к тому варианту, который нужен для статического поиска
        /// </summary>
        /// <param name="xquery">xQuery</param>
        /// <returns>Корректированный XQuery</returns>
        public static string CorrectStaticDetails(string xquery)
        {
            // STATIC is corrected before DETAILS.
            xquery = CorrectElement("STATIC", xquery);
            xquery = CorrectElement("DETAILS", xquery);
            return xquery;
        }
        /// <summary>
        /// Поправляет xQuery к тому варианту, который нужен для статического поиска
        /// </summary>
        /// <param name="xquery">xQuery</param>
        /// <returns>Корректированный XQuery</returns>
        public static string CorrectStaticXQuery(string xquery)
        {
            xquery = CorrectElement("DETAILS", xquery);
            return xquery;
        }
        static string CorrectElement(string name, string xquery)
        {
            if (string.IsNullOrEmpty(xquery))
            {
                // Null or empty input gives an empty string.
                return string.Empty;
            }
            // Every "NAME/" first gets a '/' in front, which turns an already rooted "/NAME/" into
            // "//NAME/"; the loops then fold "../NAME/" and "//NAME/" back to "/NAME/".
            // "DETAILS/a" becomes "/DETAILS/a", while "x/DETAILS/a" stays "x/DETAILS/a".
            string q = name + "/";
            if (xquery.Contains(q))
            {
                string q2 = "/" + name + "/";
                xquery = xquery.Replace(q, q2);
                q = "../" + name + "/";
                while (xquery.Contains(q))
                {
                    xquery = xquery.Replace(q, q2);
                }
                q = "//" + name + "/";
                while (xquery.Contains(q))
                {
                    xquery = xquery.Replace(q, q2);
                }
            }
            return xquery;
        }

        public static void WriteDebug(DateTime dt, int p, string text, string category)
        {
            string ts = TimeSpanToString(DateTime.Now - dt);
            string log = ts + " - " + text;
        }
        /// <summary>
        /// Characters that make checkContextName return false.
        /// </summary>
        private static Set<char> error_context_chars = new Set<char>(" ./\\\"':*&^%$#@".ToCharArray());
        public static bool checkContextName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            // True only for a non-empty name containing none of those characters.
            char[] chs = name.ToCharArray();
            for (int i = 0; i < chs.Length; i++)
            {
                if (error_context_chars.Contains(chs[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Pending delayed calls, one WinForms timer per delegate; equal delegates, with the same
        /// method and target, share one entry.
        /// </summary>
        private static Dictionary<SimpleMethod, System.Windows.Forms.Timer> methods = new Dictionary<SimpleMethod, System.Windows.Forms.Timer>();
        /// <summary>
        /// Задержка перед запуском метода в основном потоке
        /// </summary>
        /// <param name="method"></param>
        /// <param name="interval"></param>
        public static void RunDelayMethod(SimpleMethod method, int interval)
        {
            // A first call starts a timer; a repeat call before it fires restarts the countdown
            // and keeps the first call's interval, so a burst of calls runs the method once,
            // interval milliseconds after the last call.
            lock (methods)
            {
                if (!methods.ContainsKey(method))
                {
                    // A WinForms timer raises Tick through the message loop of the thread that
                    // created it, so this has to be called on a UI thread with a running message
                    // loop.
                    System.Windows.Forms.Timer tm = new System.Windows.Forms.Timer();
                    tm.Interval = interval;
                    tm.Tag = method;
                    tm.Tick += new EventHandler(tm_Tick);
                    methods.Add(method, tm);
                    tm.Start();
                }
                else
                {
                    methods[method].Stop();
                    methods[method].Start();
                }
            }
        }

        static void tm_Tick(object sender, EventArgs e)
        {
            lock (methods)
            {
                System.Windows.Forms.Timer tm = sender as System.Windows.Forms.Timer;
                // The timer is stopped, disposed and its entry dropped before the method runs, and
                // the method runs with the lock held; the lock is reentrant on the same thread, so
                // the method can call RunDelayMethod again and start a fresh timer.
                tm.Stop();
                SimpleMethod method = tm.Tag as SimpleMethod;
                tm.Dispose();
                if (method != null)
                {
                    methods.Remove(method);
                    method();
                }
            }
        }
        public static string ParseEnumString(Type type, string row)
        {
            if (string.IsNullOrEmpty(row))
            {
                return string.Empty;
            }
            List<string> ff = new List<string>();
            // Repeatedly cuts the row at the next occurrence of the type name and takes the text
            // up to the next '|' or, failing that, ')' as one qualified token; with neither left
            // the scan stops.
            while (row.Contains(type.Name + "."))
            {
                int ind_n = row.IndexOf(type.Name);
                row = row.Remove(0, ind_n);
                ind_n = row.IndexOf('|');
                if (ind_n < 0)
                {
                    ind_n = row.IndexOf(')');
                }
                if (ind_n < 0)
                {
                    break;
                }
                string sub = row.Substring(0, ind_n).Trim();
                // Duplicate tokens are kept only once.
                if (!ff.Contains(sub)) { ff.Add(sub); }
                row = row.Remove(0, ind_n);
            }
            StringBuilder sb = new StringBuilder();
            // The output lists matching members in field order, comma-separated, the form
            // GetEnumValue reads. For a type named Mode, "(Mode.A | Mode.B)" gives "A,B" when A is
            // declared first.
            foreach (FieldInfo fi in type.GetFields())
            {
                if (!fi.IsSpecialName && ff.Contains(type.Name + "." + fi.Name))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(',');
                    }
                    sb.Append(fi.Name);
                }
            }
            return sb.ToString();
        }

        public static bool PackMackCompare(string pack_mask, string pack)
        {
            // Only the file-name part of pack is compared.
            string pack_name = Path.GetFileName(pack);
            foreach (string mask in pack_mask.Split('|', ';'))
            {
                // Masks split on '|' or ';'. After Regex.Escape, '*' becomes any run and '?' any
                // one character, anchored to the whole name and case-insensitive, so "*.zip"
                // matches "data\report.ZIP". An empty mask piece matches only an empty name.
                string pattern = "^" + Regex.Escape(mask).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
                if (Regex.IsMatch(pack_name, pattern, RegexOptions.IgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Исправляет некорректные ссылки для xml документа
        /// </summary>
        /// <param name="inner">Значение атрибута</param>
        /// <returns>Исправленный текст</returns>
        public static string ReplaceBadXMLEscaping(string inner)
        {
            string[] es = { 
                              "&amp;",
                              "&lt;",
                              "&gt;",
                              "&apos;",
                              "&quot;"
                          };
            // A single left-to-right pass that escapes raw &, <, >, ' and " while leaving the five
            // standard entities as they are.
            int i = 0;
            while (i < inner.Length)
            {
                char ch = inner[i];
                int l;
                string r;
                switch (ch)
                {
                    case '&':
                        //пропускаем корректные теги
                        bool skipped = false;
                        // An '&' among the last three characters is not checked against the
                        // entities and is always escaped.
                        if (i + 3 < inner.Length)
                        {
                            // s is the rest of the string from i, so the test is whether an entity
                            // starts right at the ampersand.
                            int n = inner.Length - i;
                            if (inner.Length >= i + n)
                            {
                                string s = inner.Substring(i, n);
                                for (int k = 0; k < es.Length; k++)
                                {
                                    string e = es[k];
                                    if (s.StartsWith(e))
                                    {
                                        // A recognized entity is skipped whole.
                                        i += e.Length;
                                        skipped = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (skipped)
                        {
                            continue;
                        }
                        //замена
                        l = 5;
                        r = "&amp;";
                        break;
                    case '<':
                        r = "&lt;";
                        l = 4;
                        break;
                    case '>':
                        r = "&gt;";
                        l = 4;
                        break;
                    case '\'':
                        r = "&apos;";
                        l = 6;
                        break;
                    case '"':
                        r = "&quot;";
                        l = 6;
                        break;
                    default:
                        i++;
                        continue;
                }
                string left = i > 0 ? inner.Substring(0, i) : "";
                string right = (i < (inner.Length + 1)) ? inner.Substring(i + 1) : "";
                // The character at i is replaced by its entity, and i moves past the inserted text
                // so it is not scanned again. "a<b &amp; c&d" gives "a&lt;b &amp; c&amp;d".
                inner = left + r + right;
                i += l;
            }
            return inner;
        }
    }
}
