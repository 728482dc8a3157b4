/*
 * Checks URL and mail helpers. These include query-string parsing in MqUriHelper and URI, URL
 * building and parameter editing, and subdomain and host extraction. MIME types are looked up by
 * file extension, including a value registered for the test. Email tests cover address formatting,
 * parsing and comparison, recipient lists, copying a message, and options read from the registry.
 * Tests that write registry keys delete them in finally blocks, so later tests see the unset
 * defaults.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using SolvoFen;
using Xunit;

namespace SolvoFen.Tests
{
    public class UrlMailTests : HostTest
    {
        [Fact]
        public void QueryStringArguments()
        {
            const string url = "http://host/page?a=1&b=x%20y&c=";
            // Query keeps the leading ? and the percent encoding.
            Assert.Equal("?a=1&b=x%20y&c=", new MqUriHelper(url).Query);
            // GetArguments does not decode values, and an empty value is kept as the empty string.
            Hashtable args = new MqUriHelper(url).GetArguments();
            Assert.Equal("1", args["a"]);
            Assert.Equal("x%20y", args["b"]);
            Assert.Equal("", args["c"]);
            Hashtable uriArgs = new URI(url).GetArguments();
            Assert.Equal(3, uriArgs.Count);
            Assert.Equal("x%20y", uriArgs["b"]);
            // A URL with no query gives an empty Query and an empty table, not null.
            Assert.Equal("", new URI("http://host/page").Query);
            Assert.Empty(new MqUriHelper("http://host/page").GetArguments());
        }

        [Fact]
        public void FieldWithoutEqualsIsSkippedAndRepeatsKeepTheLast()
        {
            // A field without = is skipped.
            Hashtable args = new URI("h?a=1&flag&b=2").GetArguments();
            Assert.Equal("1", args["a"]);
            Assert.Equal("2", args["b"]);
            // When a key repeats, the last value wins.
            Assert.Equal("2", new MqUriHelper("h?a=1&a=2").GetArguments()["a"]);
        }

        [Fact]
        public void BuildUrls()
        {
            // Parts are joined with one slash, so a doubled slash at the joint collapses.
            Assert.Equal("http://www.x.com/search.aspx", URI.Combine("http://www.x.com/", "/search.aspx"));
            // A part starting with # or ? is attached with no slash before it.
            Assert.Equal("http://www.x.com/levelA/levelB#file.aspx?value=XYZ", URI.Combine("http://www.x.com/", "/levelA/", "levelB", "#file.aspx?value=XYZ"));
            // A part following a ? part is joined with &.
            Assert.Equal("http://x.com/a?b=1&c=2", URI.Combine("http://x.com/", "a", "?b=1", "c=2"));
            // Spaces are percent-encoded, and an existing %20 is left alone rather than encoded
            // twice.
            Assert.Equal("http://x.com/a%20b%20c/d", URI.Combine("http://x.com", "a b%20c", "d"));

            var uri = new URI("http://x.com/p");
            uri.AddToQS("q=a%20b&r=c");
            uri.AddToQS("s=1");
            uri.AddToQS("t=1%2B1");
            // AddToQS appends pairs, and Query comes back re-encoded: %20 as + and %2B as
            // lowercase %2b.
            Assert.Equal("?q=a+b&r=c&s=1&t=1%2b1", uri.Query);
            // A null base gives a path starting with a slash.
            Assert.Equal("/b", URI.Combine(null, "b"));
        }

        [Fact]
        public void ParametersSubDomainsAndParts()
        {
            Uri withParam = URI.AddParameter(new Uri("http://x.com/p?a=1&b=2"), "a", "new value");
            // An existing value is replaced in place, with its space encoded as +.
            Assert.Equal("?a=new+value&b=2", withParam.Query);
            // Everything before the last two labels is the subdomain. A two-label host gives
            // empty, and so does an IP address host.
            Assert.Equal("a.b", URI.GetSubDomain("a.b.example.com"));
            Assert.Equal("", URI.GetSubDomain("example.com"));
            Assert.Equal("shop", new URI("https://shop.example.com/x").GetSubDomain());
            Assert.Equal("", new URI("http://10.1.2.3/x").GetSubDomain());
            Assert.Equal("example.com", URI.GetPart("https://example.com/a?b", URI.URLPartEnum.HostName));
            Assert.Equal("ftp://example.com", URI.GetPart("ftp://example.com", URI.URLPartEnum.HostName));
        }

        [Fact]
        public void MimeTypeOfAFileName()
        {
            // Registers a test extension under HKEY_CLASSES_ROOT with a Content Type value. The
            // lookup finds it though the file name differs in case, and the finally removes the
            // key.
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(".solvofentest"))
            {
                key.SetValue("Content Type", "application/x-solvofen");
            }
            try
            {
                Assert.Equal("application/x-solvofen", MIME.GetMimeType("report.SolvoFenTest"));
                // For a.b.png the last extension decides.
                Assert.Equal("image/jpeg", MIME.GetMimeType("photo.jpeg"));
                Assert.Equal("image/png", MIME.GetMimeType("a.b.png"));
                // PHOTO.JPG and a name with no extension both give application/octet-stream.
                Assert.Equal("application/octet-stream", MIME.GetMimeType("PHOTO.JPG"));
                Assert.Equal("application/octet-stream", MIME.GetMimeType("noextension"));
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(".solvofentest");
            }
        }

        [Fact]
        public void EmailAddresses()
        {
            // The name is quoted and the address put in angle brackets; with no name only the
            // address is returned.
            Assert.Equal("\"Ann Lee\" <ann@corp.com>", Email.Build("Ann Lee", "ann@corp.com"));
            Assert.Equal("ann@corp.com", Email.Build("", "ann@corp.com"));
            // Parse strips the quotes and the spaces inside the angle brackets.
            Email.Parse("\"Ann Lee\" < ann@corp.com >", out string name, out string address);
            Assert.Equal("Ann Lee", name);
            Assert.Equal("ann@corp.com", address);
            Assert.Equal("bob@corp.com", Email.ExtractEmailAddress("bob@corp.com"));
            // Only the addresses are compared, ignoring case, and 0 means they match.
            Assert.Equal(0, Email.Compare("Ann <ANN@corp.com>", "ann@corp.com"));
            // ExtractDomain keeps the @, and ExtractUsername returns the part before it.
            Assert.Equal("@corp.com", Email.ExtractDomain("Ann <ann@corp.com>"));
            Assert.Equal("ann", Email.ExtractUsername("Ann <ann@corp.com>"));
            // Domains compare case-insensitively.
            Assert.True(Email.IsInDomain("x@Corp.com", "y@corp.COM"));
            Assert.False(Email.IsInDomain("x@corp.com", "y@other.com"));
            // An address without @, or one in the yourcompany placeholder domain with or without
            // .com, counts as a demo address.
            Assert.True(Email.IsDemoEmail("someone@yourcompany"));
            Assert.True(Email.IsDemoEmail("noat"));
            Assert.True(Email.IsDemoEmail("someone@yourcompany.com"));
            Assert.True(Email.IsValidEmailAddressText("Ann <ann@corp.com>"));
            Assert.False(Email.IsValidEmailAddressText("ann(at)corp.com"));
            // A semicolon counts as an invalid character, while dots and @ do not.
            Assert.True(Email.ContainsInvalidCharacters("a;b"));
            Assert.False(Email.ContainsInvalidCharacters("a.b@c"));
        }

        [Fact]
        public void ComposeAnEmailRecord()
        {
            var mail = new Email { Subject = "Hi", Body = "Text", ID = 3 };
            // AddTo and AddRecipient both feed Recipients, joined with ; and formatted as
            // Email.Build does.
            Assert.True(mail.AddTo("Ann", "ann@corp.com"));
            Assert.True(mail.AddRecipient("bob@corp.com"));
            Assert.True(mail.AddCC("", "cc@corp.com"));
            // Adding the same CC twice still returns true, but CC holds the address once.
            Assert.True(mail.AddCC("", "cc@corp.com"));
            Assert.True(mail.AddBcc("Boss", "boss@corp.com"));
            Assert.True(mail.SetFrom("Me", "me@corp.com"));
            Assert.True(mail.AddFileAttachment("/tmp/a.pdf"));
            Assert.True(mail.AddFileAttachment("/tmp/b.pdf"));
            Assert.Equal("\"Ann\" <ann@corp.com>;bob@corp.com", mail.Recipients);
            Assert.Equal("cc@corp.com", mail.CC);
            Assert.Equal("\"Boss\" <boss@corp.com>", mail.BCC);
            Assert.Equal("\"Me\" <me@corp.com>", mail.From);
            Assert.Equal("/tmp/a.pdf;/tmp/b.pdf", mail.Attachments);
            // RemoveRecipient matches the bare address against the quoted entry.
            Assert.True(mail.RemoveRecipient("bob@corp.com"));
            Assert.Equal(new[] { "\"Ann\" <ann@corp.com>" }, mail.RecipientsList());
            mail.ReturnReceipt = true;

            var copy = new Email();
            // CopyFrom returns false for null. ReturnReceipt shows up in the copy as
            // RequireReceipt, and Body as BodyText.
            Assert.True(copy.CopyFrom(mail));
            Assert.False(copy.CopyFrom(null));
            Assert.True(copy.RequireReceipt);
            Assert.Equal("Text", copy.BodyText);
            // ToString puts each header on its own line.
            Assert.Contains("\nTo: \"Ann\" <ann@corp.com>", copy.ToString());
            Assert.Contains("\nSubject: Hi", copy.ToString());
        }

        [Fact]
        public void ImageTagOptionsComeFromTheRegistry()
        {
            const string options = @"Software\Pelsavik\CensusWeb\Options";
            // Both options read false while unset. The first accepts the number 1, and the
            // isolation option accepts the string True.
            Assert.False(Email.ImageTagLogicDisabled());
            Assert.False(Email.IsolateImageTagLogicDisabled());
            SetRegistry(options, "DisableImageTagLogic", 1);
            SetRegistry(options, "DisableImageTagLogicIsolation", "True");
            try
            {
                Assert.True(Email.ImageTagLogicDisabled());
                Assert.True(Email.IsolateImageTagLogicDisabled());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(options);
            }
        }
    }
}
