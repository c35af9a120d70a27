/*
 * Stimulation-step choices of the EP measure screens: a step number 0..Magic.NumStimSteps-1, or All.
 */

namespace ZenbeLor.Mobius.Logic
{
    public abstract class EPhysStimSettings
    {
        public abstract class StimStepTypes
        {
            // One past the last step number: blocks of every step are shown.
            public const int All = Magic.NumStimSteps;
        }
    }
}
