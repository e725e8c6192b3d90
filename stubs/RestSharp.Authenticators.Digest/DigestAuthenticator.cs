// Stand-in for the RestSharp.Authenticators.Digest package (not served by the registry here):
// HTTP digest authentication (RFC 2617, MD5, qop="auth") for RestSharp 106, as HttpConectionService uses it.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace RestSharp.Authenticators.Digest
{
    public class DigestAuthenticator : IAuthenticator
    {
        private readonly string user;
        private readonly string password;

        public DigestAuthenticator(string user, string password)
        {
            this.user = user;
            this.password = password;
        }

        /// <summary>
        /// The client sends its body unbuffered, so the framework cannot answer a 401 by sending it again:
        /// a body-less request with the same method and URL fetches the challenge first, and the real
        /// request then carries the answer. No challenge (or a refused login) leaves the request as it is.
        /// </summary>
        public void Authenticate(IRestClient client, IRestRequest request)
        {
            Uri uri = client.BuildUri(request);
            string method = request.Method.ToString();
            var challenge = GetChallenge(uri, method);
            if (challenge == null)
            {
                return;
            }
            challenge.TryGetValue("realm", out string realm);
            challenge.TryGetValue("nonce", out string nonce);
            string path = uri.PathAndQuery;
            string cnonce = Guid.NewGuid().ToString("N");
            const string nc = "00000001";
            string ha1 = Md5(user + ":" + realm + ":" + password);
            string ha2 = Md5(method + ":" + path);
            bool qopAuth = challenge.TryGetValue("qop", out string qop) && Regex.IsMatch(qop, @"(^|[\s,])auth($|[\s,])");
            string header = $"Digest username=\"{user}\", realm=\"{realm}\", nonce=\"{nonce}\", uri=\"{path}\", algorithm=MD5";
            if (qopAuth)
            {
                header += $", qop=auth, nc={nc}, cnonce=\"{cnonce}\", response=\"{Md5(ha1 + ":" + nonce + ":" + nc + ":" + cnonce + ":auth:" + ha2)}\"";
            }
            else
            {
                header += $", response=\"{Md5(ha1 + ":" + nonce + ":" + ha2)}\"";
            }
            if (challenge.TryGetValue("opaque", out string opaque))
            {
                header += $", opaque=\"{opaque}\"";
            }
            request.AddOrUpdateHeader("Authorization", header);
        }

        /// <summary>Sends the body-less request and returns the digest challenge's fields, or null when there is none.</summary>
        private static Dictionary<string, string> GetChallenge(Uri uri, string method)
        {
            var probe = (HttpWebRequest)WebRequest.Create(uri);
            probe.Method = method;
            probe.AllowAutoRedirect = false;
            if (method != "GET")
            {
                probe.ContentLength = 0;
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)probe.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                response = (HttpWebResponse)ex.Response;
            }
            catch (WebException)
            {
                return null;
            }
            using (response)
            {
                string header = response.Headers[HttpResponseHeader.WwwAuthenticate];
                if (response.StatusCode != HttpStatusCode.Unauthorized || header == null
                    || !header.TrimStart().StartsWith("Digest", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match m in Regex.Matches(header.TrimStart().Substring(6), @"(\w+)\s*=\s*(?:""([^""]*)""|([^\s,]+))"))
                {
                    fields[m.Groups[1].Value] = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
                }
                return fields;
            }
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
