/*
 * Callback types: one receives each found PjInfo, the other an int result.
 */
using System.Security.AccessControl;

namespace ContentsManagementApp.Model
{
    public delegate void DelegateOnPjInfo(PjInfo foundPjInfo);
    public delegate void DelegateOnSearchEnd(int result);

} //namespace
