using System;

namespace SolvoFen
{
    public class MqHTMLTidy
    {
        //---------------------------------------
        /// <summary>
        /// Gets back a cleaned up and made xhtml compliant HTML out of given string
        /// diagnose here http://validator.w3.org/
        /// </summary>
        /// <param name="strHtmlUTF16le"></param>
        /// <returns></returns>
        public static string CleanHTML(string strHtmlUTF16le)
        {
            // On any failure the input is returned unchanged, so callers can't tell cleaned output
            // from raw input.
            string strCleanHTML = strHtmlUTF16le;
            try
            {
                // Creates the Tidy COM object by CLSID. If that server is not registered, this
                // throws and the input comes back unchanged.
                Tidy.Document tidyDocument = (Tidy.Document)Activator.CreateInstance(
                                                            System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(
                                                            new Guid("20A80B2B-6D69-40B7-A66A-D63C60B4878C")));

                #region options that are set
                //http://tidy.sourceforge.net/docs/quickref.html
                tidyDocument.SetOptBool(TidyATL.TidyOptionId.TidyQuiet, 1);
                tidyDocument.SetOptBool(TidyATL.TidyOptionId.TidyMark, 0);//Don't show announcement that document was converted with tidy
                tidyDocument.SetOptInt(TidyATL.TidyOptionId.TidyWrapLen, 0);//Line does not wrap
                tidyDocument.SetOptBool(TidyATL.TidyOptionId.TidyShowWarnings, 0);//Don't show Warnings
                tidyDocument.SetOptBool(TidyATL.TidyOptionId.TidyForceOutput, 1);// If errors found still produce OUtput

                // All three are UTF-16LE because .NET strings cross COM as UTF-16.
                tidyDocument.SetOptValue(TidyATL.TidyOptionId.TidyCharEncoding, "utf16le");
                tidyDocument.SetOptValue(TidyATL.TidyOptionId.TidyInCharEncoding, "utf16le");
                tidyDocument.SetOptValue(TidyATL.TidyOptionId.TidyOutCharEncoding, "utf16le");
                #endregion options that are set

                //Parse document to html
                tidyDocument.ParseString(strHtmlUTF16le);

                tidyDocument.CleanAndRepair();
                tidyDocument.RunDiagnostics();


                strCleanHTML = tidyDocument.SaveString();

                return strCleanHTML;

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return strCleanHTML;
            }
        }


    }
}
