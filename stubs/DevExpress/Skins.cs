// Stand-in for DevExpress skins (no registry serves DevExpress): the calls only keep their values.
using System.Collections.Generic;
using System.Reflection;

namespace DevExpress.Skins
{
    public class SkinManager
    {
        private static readonly SkinManager defaultManager = new SkinManager();

        public static SkinManager Default
        {
            get { return defaultManager; }
        }

        public static bool FormSkinsEnabled { get; private set; }

        public List<Assembly> RegisteredAssemblies { get; } = new List<Assembly>();

        public static void EnableFormSkins()
        {
            FormSkinsEnabled = true;
        }

        public void RegisterAssembly(Assembly assembly)
        {
            RegisteredAssemblies.Add(assembly);
        }
    }
}

namespace DevExpress.UserSkins
{
    /// <summary>
    /// Stand-in: marks the assembly that holds the bonus skins.
    /// </summary>
    public class BonusSkins
    {
    }
}
