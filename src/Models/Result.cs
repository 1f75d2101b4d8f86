/*
 * Outcome codes returned by the discovery, parsing, configuration and firmware-flashing
 * operations.
 */
namespace FlexSwitch.Config.Models
{
    public enum Result
    {
        Connected,
        Timeout,
        Configured,
        ConfiguredAndSaved,
        HashFalse,
        ErrorInOperation,
        FlashParsingError,
        SuccessfulFlashParsing,
        CouldNotConnect
    }
}
