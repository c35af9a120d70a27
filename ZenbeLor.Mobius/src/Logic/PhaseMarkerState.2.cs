/*
 * Enumerates the four states a phase marker can take, including NotSet.
 */
namespace ZenbeLor.Mobius.Logic
{
   public enum PhaseMarkerState { InProgress, Final, NotFinal, NotSet }
}
