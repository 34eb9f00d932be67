/*
 * Access levels numbered 0–2, which are also the indexes of UserAccessUtil's name table.
 */
namespace AccessControl
{
    public enum UserAccessRight
    {
        Disabled = 0,
        View = 1,
        Control = 2,
    }
}
