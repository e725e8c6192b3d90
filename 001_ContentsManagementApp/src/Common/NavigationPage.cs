/*
 * Lists four navigation page values, with top first at zero.
 */
namespace ContentsManagementApp.Common
{
    public enum NavigationPage
    {
        top,
        edit,
        top_OutputProject,
        create
    }
}
