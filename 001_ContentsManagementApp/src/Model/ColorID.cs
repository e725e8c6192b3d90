/*
 * Numbers seven color choices, from off at 0 to custom at 6.
 */
namespace ContentsManagementApp.Model
{
    public enum ColorID : int
    {
        off = 0,
        warmWhite = 1,
        coolWhite = 2,
        red = 3,
        blue = 4,
        green = 5,
        custom = 6,
    }
}
