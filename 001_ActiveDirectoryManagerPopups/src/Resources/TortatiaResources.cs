using System.Resources;

namespace Resources
{
    /// <summary>
    /// The site's message texts, TortatiaResources.resx embedded in this assembly. The pages read
    /// them through these properties, MessageBuilder through
    /// HttpContext.GetGlobalResourceObject("TortatiaResources", key) (GlobalResourceProviderFactory).
    /// </summary>
    public static class TortatiaResources
    {
        public static readonly ResourceManager ResourceManager = new ResourceManager(typeof(TortatiaResources));

        public static string SAVED_SUCCESSFULLY_MSG
        {
            get { return ResourceManager.GetString("SAVED_SUCCESSFULLY_MSG"); }
        }

        public static string ALREADY_EXISTS_MSG
        {
            get { return ResourceManager.GetString("ALREADY_EXISTS_MSG"); }
        }

        public static string PLS_SELECT_ATLEAST_ONE_OU_MSG
        {
            get { return ResourceManager.GetString("PLS_SELECT_ATLEAST_ONE_OU_MSG"); }
        }

        public static string SUCCESSFULLY_SAVED_MSG
        {
            get { return ResourceManager.GetString("SUCCESSFULLY_SAVED_MSG"); }
        }
    }
}
