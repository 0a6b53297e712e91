// Stand-in for DevExpress look and feel (no registry serves DevExpress): the settings only keep
// their values.
using System.ComponentModel;

namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle
    {
        Skin
    }

    public class UserLookAndFeel
    {
        public bool UseWindowsXPTheme { get; set; }
        public LookAndFeelStyle Style { get; set; }
        public string SkinName { get; set; }
    }

    public class DefaultLookAndFeel : Component
    {
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
    }
}
