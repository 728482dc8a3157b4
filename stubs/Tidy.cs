// Stand-in for the HTML Tidy COM component (TidyATL.dll), which does not run here. Document hands
// on to Debian's libtidy (package libtidy5deb1) through P/Invoke; the text is passed to it as
// UTF-16LE bytes, the encoding the caller sets.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TidyATL
{
    /// <summary>
    /// The options SolvoFen sets.
    /// </summary>
    public enum TidyOptionId
    {
        TidyCharEncoding,
        TidyInCharEncoding,
        TidyOutCharEncoding,
        TidyMark,
        TidyQuiet,
        TidyShowWarnings,
        TidyForceOutput,
        TidyWrapLen
    }
}

namespace Tidy
{
    using TidyATL;

    public class Document
    {
        private const string LIBTIDY = "libtidy.so.5deb1";

        [StructLayout(LayoutKind.Sequential)]
        private struct TidyBuffer
        {
            public IntPtr allocator;
            public IntPtr bp;
            public uint size;
            public uint allocated;
            public uint next;
        }

        [DllImport(LIBTIDY)] private static extern IntPtr tidyCreate();
        [DllImport(LIBTIDY)] private static extern void tidyRelease(IntPtr tdoc);
        [DllImport(LIBTIDY)] private static extern int tidyOptParseValue(IntPtr tdoc, string optnam, string val);
        [DllImport(LIBTIDY)] private static extern int tidySetErrorBuffer(IntPtr tdoc, IntPtr errbuf);
        [DllImport(LIBTIDY)] private static extern int tidyParseBuffer(IntPtr tdoc, IntPtr buf);
        [DllImport(LIBTIDY)] private static extern int tidyCleanAndRepair(IntPtr tdoc);
        [DllImport(LIBTIDY)] private static extern int tidyRunDiagnostics(IntPtr tdoc);
        [DllImport(LIBTIDY)] private static extern int tidySaveBuffer(IntPtr tdoc, IntPtr outbuf);
        [DllImport(LIBTIDY)] private static extern void tidyBufInit(IntPtr buf);
        [DllImport(LIBTIDY)] private static extern void tidyBufAppend(IntPtr buf, byte[] vp, uint size);
        [DllImport(LIBTIDY)] private static extern void tidyBufFree(IntPtr buf);

        private readonly IntPtr _doc;
        private readonly IntPtr _errors;

        public Document()
        {
            _doc = tidyCreate();
            // Tidy's messages go to a buffer of their own rather than to standard error.
            _errors = NewBuffer();
            tidySetErrorBuffer(_doc, _errors);
        }

        ~Document()
        {
            tidyRelease(_doc);
            FreeBuffer(_errors);
        }

        public void SetOptBool(TidyOptionId option, int value)
        {
            SetOption(option, value != 0 ? "yes" : "no");
        }

        public void SetOptInt(TidyOptionId option, int value)
        {
            SetOption(option, value.ToString());
        }

        public void SetOptValue(TidyOptionId option, string value)
        {
            SetOption(option, value);
        }

        public int ParseString(string html)
        {
            IntPtr buffer = NewBuffer();
            try
            {
                byte[] bytes = Encoding.Unicode.GetBytes(html);
                tidyBufAppend(buffer, bytes, (uint)bytes.Length);
                return tidyParseBuffer(_doc, buffer);
            }
            finally
            {
                FreeBuffer(buffer);
            }
        }

        public int CleanAndRepair()
        {
            return tidyCleanAndRepair(_doc);
        }

        public int RunDiagnostics()
        {
            return tidyRunDiagnostics(_doc);
        }

        public string SaveString()
        {
            IntPtr buffer = NewBuffer();
            try
            {
                tidySaveBuffer(_doc, buffer);
                var content = (TidyBuffer)Marshal.PtrToStructure(buffer, typeof(TidyBuffer));
                byte[] bytes = new byte[content.size];
                if (content.size > 0)
                {
                    Marshal.Copy(content.bp, bytes, 0, bytes.Length);
                }
                return Encoding.Unicode.GetString(bytes).TrimStart('\uFEFF');
            }
            finally
            {
                FreeBuffer(buffer);
            }
        }

        private void SetOption(TidyOptionId option, string value)
        {
            if (tidyOptParseValue(_doc, OptionName(option), value) == 0)
            {
                throw new ArgumentException("Tidy refused the value " + value + " for " + option);
            }
        }

        private static string OptionName(TidyOptionId option)
        {
            switch (option)
            {
                case TidyOptionId.TidyCharEncoding: return "char-encoding";
                case TidyOptionId.TidyInCharEncoding: return "input-encoding";
                case TidyOptionId.TidyOutCharEncoding: return "output-encoding";
                case TidyOptionId.TidyMark: return "tidy-mark";
                case TidyOptionId.TidyQuiet: return "quiet";
                case TidyOptionId.TidyShowWarnings: return "show-warnings";
                case TidyOptionId.TidyForceOutput: return "force-output";
                default: return "wrap";
            }
        }

        private static IntPtr NewBuffer()
        {
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TidyBuffer)));
            tidyBufInit(buffer);
            return buffer;
        }

        private static void FreeBuffer(IntPtr buffer)
        {
            tidyBufFree(buffer);
            Marshal.FreeHGlobal(buffer);
        }
    }
}
