/*
 * Runs HTML through an HTML Tidy document set to be quiet, omit its generator mark and not wrap
 * lines, with UTF-16LE as the general, input and output encoding. It then parses, repairs,
 * diagnoses and returns the tidied markup. If any step throws, the error is logged and the
 * unchanged input is returned.
 */
using System;
using Tidy;
using TidyATL;

namespace SolvoFen
{
    public class MqHTMLTidy
    {
        public static string CleanHTML(string strHtmlUTF16le)
        {
            var originalContent = strHtmlUTF16le;
            
            //HTML has an encoding which only compiles cleaning the object utf16le.
            try
            {
                Document doc = new Document();

                doc.SetOptBool(TidyOptionId.TidyQuiet, 1); //Quiet

                doc.SetOptBool(TidyOptionId.TidyMark, 0);

                //No wrapping
                doc.SetOptInt(TidyOptionId.TidyWrapLen, 0);

                doc.SetOptBool(TidyOptionId.TidyShowWarnings, 0);

                // Forced output makes Tidy produce markup even when it reports errors, so
                // SaveString still has content to return.
                doc.SetOptBool(TidyOptionId.TidyForceOutput, 1);

                doc.SetOptValue(TidyOptionId.TidyCharEncoding, "utf16le");

                doc.SetOptValue(TidyOptionId.TidyInCharEncoding, "utf16le");

                doc.SetOptValue(TidyOptionId.TidyOutCharEncoding, "utf16le");

                doc.ParseString(strHtmlUTF16le);

                doc.CleanAndRepair();
                doc.RunDiagnostics();
                strHtmlUTF16le = doc.SaveString();
                return strHtmlUTF16le;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return originalContent;
            }
        }
    }
}
