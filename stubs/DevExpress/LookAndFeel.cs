// Stand-in for DevExpress.LookAndFeel (Utils.v*.dll): the skin the controls are drawn with; it is only
// remembered, nothing is drawn here.
namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        public static UserLookAndFeel Default { get; } = new UserLookAndFeel();

        public string SkinName { get; set; } = "DevExpress Style";
    }
}
