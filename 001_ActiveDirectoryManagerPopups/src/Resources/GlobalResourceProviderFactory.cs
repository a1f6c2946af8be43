using System.Globalization;
using System.Resources;
using System.Web.Compilation;

namespace Resources
{
    /// <summary>
    /// Hands HttpContext.GetGlobalResourceObject(classKey, key) the resources Resources.classKey
    /// embedded in this assembly (web.config: globalization resourceProviderFactoryType). The site
    /// has no App_GlobalResources: Mono compiles that folder with warnings as errors, and its
    /// generated Resources.TortatiaResources clashes with the class the precompiled pages use.
    /// </summary>
    public class GlobalResourceProviderFactory : ResourceProviderFactory
    {
        /// <summary>
        /// Mono passes the class key with its "Resources." prefix, .NET without it.
        /// </summary>
        public override IResourceProvider CreateGlobalResourceProvider(string classKey)
        {
            return new ResourceProvider(new ResourceManager(classKey.StartsWith("Resources.") ? classKey : "Resources." + classKey, typeof(GlobalResourceProviderFactory).Assembly));
        }

        /// <summary>
        /// The site has no page-local resources.
        /// </summary>
        public override IResourceProvider CreateLocalResourceProvider(string virtualPath)
        {
            return null;
        }

        private class ResourceProvider : IResourceProvider
        {
            private readonly ResourceManager resourceManager;

            public ResourceProvider(ResourceManager resourceManager)
            {
                this.resourceManager = resourceManager;
            }

            public IResourceReader ResourceReader
            {
                get { return null; }
            }

            public object GetObject(string resourceKey, CultureInfo culture)
            {
                return resourceManager.GetObject(resourceKey, culture);
            }
        }
    }
}
