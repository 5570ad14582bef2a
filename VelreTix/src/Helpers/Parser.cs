/*
 * Pulls a quoted value out of text of the form name = "value", which is used here for the
 * SubjectDN and szPKCS7 fields.
 */
using System.Text.RegularExpressions;

namespace VelreTix.Helpers
{
    public class Parser
    {
        public static string ParseCertInfoRequest(string certRequestResult)
        {
            return GetGroup(certRequestResult, "SubjectDN", 2);
        }

        private static string GetGroup(string text, string matchText, int groupNumber, RegexOptions regexOptions = RegexOptions.Singleline)
        {
            // Exactly one whitespace character must follow '='. For SubjectDN = "CN=A", group 2 is
            // CN=A. A failed match leaves group 2 empty, so null is returned.
            Regex rx = new Regex("(" + matchText + "\\s*=\\s\")([^\"]*)(\")", regexOptions);
            Match m = rx.Match(text);
            if (m.Groups.Count > groupNumber && m.Groups[groupNumber].Value != "")
                return m.Groups[groupNumber].Value;

            return null;
        }
        public static string ParseCertResponse(string certIssueResponse)
        {
            return GetGroup(certIssueResponse, "szPKCS7", 2, RegexOptions.Multiline);
        }
    }
}
