using System;
using System.Text.RegularExpressions;

namespace MuseCore.utils
{
    public class ExportUtils
    {
        public const string kHTTPPrefix = "http://";
        public const string kHTTPSPrefix = "https://";

        /**
         * Never append "/", It will end up having multiple "/"s at the end of the url
         * */
        public static string NormalizeDomainName(string domain)
        {
            if (string.IsNullOrWhiteSpace(domain))
            {
                throw new ArgumentException("Not a valid domain");
            }
            domain = PostProcessDomainName(domain.Trim());
            if (!domain.StartsWith(kHTTPPrefix) && !domain.StartsWith(kHTTPSPrefix))
            {
                domain = kHTTPPrefix + domain;
            }
            // No need to append "/" - could lead to multiple "/"s at the end of URL later on
            return domain;
        }

        /**
         * Used to get a domain name that will in the export timestamp list. It NEEDS to be ,such that export to DomainA and DomainB produce 2 separate timestamps
         * But export to domainA and domainA is marked to be the same.
         * **/
        public static string NormalizeDomainNameForTimestamp(string domain)
        {
            return NormalizeDomainName(domain).ToLower();
        }

        /**
         * http://example.com/ => http://example.com
         * Domain Names cannot be null or only slash
         * */
        public static string PostProcessDomainName(string domain)
        {
            if (string.IsNullOrWhiteSpace(domain))
            {
                throw new ArgumentException("Not a valid domain");
            }
            domain = domain.Trim().TrimEnd('/');
            if (string.IsNullOrEmpty(domain))
            {
                throw new ArgumentException("Domain is only slashes");
            }
            return domain;
        }

        /**
         * /                     => ""
         * abcd                  => abcd
         *   foo/bar/abc         => foo/bar/abc
         * /foo/bar/abc          => foo/bar/abc
         *   /foo/bar/abc        => foo/bar/abc
         *   foo///bar/abc       => foo/bar/abc
         * 
         * */
        public static string PostProcessRemoteDir(string remoteDir)
        {
            if (!String.IsNullOrEmpty(remoteDir))
            {
                remoteDir = remoteDir.Trim().Trim('/').Trim();
                Regex regex = new Regex(@"\/+");
                remoteDir = regex.Replace(remoteDir, match => "/");
            }
            return remoteDir;
        }
    }
}
