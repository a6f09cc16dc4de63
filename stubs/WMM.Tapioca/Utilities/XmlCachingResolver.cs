// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Xml;

namespace WMM.Tapioca.Utilities
{
    /// <summary>
    /// Resolves documents; web documents are downloaded through ProxyServer and, when caching,
    /// kept in a cache folder and served from it afterwards.
    /// </summary>
    public class XmlCachingResolver : XmlUrlResolver
    {
        private readonly bool cache;

        public XmlCachingResolver(bool cache)
        {
            this.cache = cache;
        }

        public WebProxy ProxyServer { get; set; }

        /// <summary>
        /// The folder the web documents are kept in, one subfolder per host.
        /// </summary>
        private static string CacheFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tapioca", "Cache"); }
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            if (absoluteUri.Scheme != Uri.UriSchemeHttp && absoluteUri.Scheme != Uri.UriSchemeHttps)
            {
                return base.GetEntity(absoluteUri, role, ofObjectToReturn);
            }
            string cacheFile = Path.Combine(CacheFolder, absoluteUri.Host, absoluteUri.AbsolutePath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
            if (cache && File.Exists(cacheFile))
            {
                return File.OpenRead(cacheFile);
            }
            byte[] content;
            try
            {
                HttpClientHandler handler = new HttpClientHandler { Proxy = ProxyServer, UseProxy = ProxyServer != null };
                using (HttpClient client = new HttpClient(handler))
                {
                    content = client.GetByteArrayAsync(absoluteUri).GetAwaiter().GetResult();
                }
            }
            catch (HttpRequestException ex)
            {
                throw new WebException(absoluteUri + ": " + ex.Message, ex);
            }
            if (cache)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
                File.WriteAllBytes(cacheFile, content);
            }
            return new MemoryStream(content);
        }
    }
}
