/*
 * Two-value setting; Enabled is the default value, zero.
 */
namespace FlexSwitch.Config.Models.Configuration
{
    public enum Status
    {
        Enabled,
        Disabled
    }
}
