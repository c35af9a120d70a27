/*
 * Event handler signature taking a sender and StimChannelArgs for target-channel updates.
 */
namespace ZenbeLor.Mobius.Nodes.Gui
{
   public delegate void UpdateTargetChannelsEventHandler(object sender, StimChannelArgs e);
}
