/*
 * Color selection modes (none, ACI, TrueColor) and a normal or list-only display style.
 */
namespace frmsExtensions
{
    public enum SelectedColorMode{
        ACI=1,TrueColor=2, Nothing=0
    }

    public enum ShowStyle
    {
        Normal = 0,
        ListOnly = 1
    }
}
