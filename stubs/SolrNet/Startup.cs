// Stands in for SolrNet and the Solr server: registers the operations with the service locator.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using CommonServiceLocator;

namespace SolrNet
{
    public static class Startup
    {
        /// <summary>The service locator set by Init; other services can be registered with it too.</summary>
        public static readonly Container Container = new Container();

        /// <summary>
        /// Makes ServiceLocator.Current.GetInstance&lt;ISolrOperations&lt;T&gt;&gt;() answer from the index
        /// the URL names: a folder for file:///path or a plain path; for an http URL, a folder under
        /// the temporary folder named from its host, port and path, so every process given the same
        /// URL shares one index.
        /// </summary>
        public static void Init<T>(string serverURL)
        {
            var operations = new SolrServer<T>(IndexFolder(serverURL));
            Container.Register<ISolrOperations<T>>(() => operations);
            ServiceLocator.SetLocatorProvider(() => Container);
        }

        private static string IndexFolder(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                var name = Regex.Replace(uri.Host + "_" + uri.Port + uri.AbsolutePath, "[^A-Za-z0-9.-]+", "_").Trim('_');
                return Path.Combine(Path.GetTempPath(), "solr_" + name);
            }

            return uri != null && uri.IsFile ? uri.LocalPath : Path.GetFullPath(url);
        }
    }

    /// <summary>A service locator holding one factory per service type.</summary>
    public class Container : ServiceLocatorImplBase
    {
        private readonly Dictionary<Type, Func<object>> factories = new Dictionary<Type, Func<object>>();

        public void Register<TService>(Func<TService> factory)
        {
            lock (factories)
            {
                factories[typeof(TService)] = () => factory();
            }
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            Func<object> factory;
            lock (factories)
            {
                if (!factories.TryGetValue(serviceType, out factory))
                {
                    throw new ActivationException(serviceType.FullName + " is not registered");
                }
            }

            return factory();
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            lock (factories)
            {
                return factories.TryGetValue(serviceType, out var factory) ? new[] { factory() } : new object[0];
            }
        }
    }
}
