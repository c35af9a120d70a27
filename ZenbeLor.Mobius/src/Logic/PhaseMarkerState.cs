/*
 * Names the four states a phase marker can take, each pinned to an explicit integer.
 */
namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// The states of a phase marker.
    /// </summary>
    public enum PhaseMarkerState
    {
        InProgress = 0,
        Final = 1,
        NotFinal = 2,
        NotSet = 3,
    }
}
