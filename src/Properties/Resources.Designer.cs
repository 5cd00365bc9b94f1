namespace Insomniate.Properties
{
    /// <summary>
    /// Typed access to Resources.resx, in the form Visual Studio generates.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Insomniate.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        //Tray icon
        internal static global::System.Drawing.Icon systray
        {
            get
            {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("systray");
            }
        }
    }
}
