// Stand-in for ETS's Knx.Ets.Common.Types: ETS is the host program and no registry serves it.
namespace Knx.Ets.Common.Types.Enumerations
{
    public enum CompletionStatus
    {
        Undefined,
        Default,
        Editing,
        Locked,
        Accepted,
        Disabled,
        LockedByProgram
    }

    public enum NumberTypes
    {
        Signed,
        Unsigned
    }
}
