using System;
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;
using ZenbeLor.Mobius.Application;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Mobius.Nodes.Gui;

namespace ZenbeLor.Tests.Mobius
{
	[TestFixture]
	public class AppStartTests
	{
		/// <summary>
		/// Writes a workflow on two tabs: a replay node on Main linked to a single channel display
		/// on Charts, after a node of the given key if any.
		/// </summary>
		static string WriteWorkflow( string extraKey )
		{
			string dir = Path.Combine( Path.GetTempPath(), "start_" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( dir );
			string path = Path.Combine( dir, "two_tabs.moflo" );
			File.WriteAllText( path, "<?xml version=\"1.0\"?><protocol><library_name>electrophysiology</library_name>"
				+ "<layout_container><tab_page><name>Main</name></tab_page><tab_page><name>Charts</name></tab_page></layout_container>"
				+ "<node_list>" + ( extraKey == null ? "" : Node( extraKey, 0 ) ) + Node( "replay_data", 0 ) + Node( "display_single_channel", 1 ) + "</node_list>"
				+ "<link_list><link><producer_id>replay_data_1</producer_id><receiver_id>display_single_channel_1</receiver_id>"
				+ "<datatype>med64_data</datatype></link></link_list></protocol>" );
			return path;
		}

		static string Node( string key, int tab )
		{
			return "<node><key>" + key + "</key><id>" + key + "_1</id><node_layout_info><x>10</x><y>10</y><height>200</height>"
				+ "<width>300</width><tab_page_index>" + tab + "</tab_page_index></node_layout_info></node>";
		}

		/// <summary>Opens the file as Main does for args[0], on a window without a workflow.</summary>
		internal static void OpenAsMainDoes( string path )
		{
			ProgramHarness.Click( "closeToolStripMenuItem_Click" );
			ProgramHarness.OnUi( delegate { ProgramHarness.Window.OpenProtocolFileFromCommandLine( path ); } );
		}

		/// <summary>The node screens on each tab page, as "tab:title|title;".</summary>
		static string Screens()
		{
			string shown = "";
			ProgramHarness.OnUi( delegate
			{
				foreach ( TabPage page in AppUi.Field<TabControl>( ProgramHarness.Window, "tabControl1" ).TabPages )
				{
					shown += page.Text + ":";
					foreach ( Control c in page.Controls )
						if ( c is BaseNodeGui )
							shown += ( (BaseNodeGui)c ).Title + "|";
					shown += ";";
				}
			} );
			return shown;
		}

		[Test]
		public void CommandLineWorkflow_OpensWithItsNodeScreensInTheirTabs()
		{
			OpenAsMainDoes( WriteWorkflow( null ) );
			Protocol p = ProgramHarness.Logic.Protocol;
			Assert.AreEqual( 2, p.Length );
			CollectionAssert.AreEqual( new int[] { 0 }, p.GetProviderIndicesOfIndex( 1 ) );
			Assert.AreEqual( "Main:" + p.NodeList.Nodes[0].FullName + "|;Charts:" + p.NodeList.Nodes[1].FullName + "|;", Screens() );
		}

		[Test]
		public void WorkflowNamingAnUnlicensedKey_IsRefusedWhole()
		{
			// Outside the demo period only the always allowed nodes are licensed: the micrograph
			// display loads, the replay node after it does not, and the whole workflow is refused.
			string path = WriteWorkflow( "display_micrograph" );
			CopyProtection noDemo = new CopyProtection( DateTime.Parse( SvnInfo.DateAndTime ) );
			string refused = null;
			ProgramHarness.Click( "closeToolStripMenuItem_Click" );
			ProgramHarness.OnUi( delegate { refused = ProgramHarness.Logic.Protocol.LoadFromFile( Application.StartupPath + "/", path, noDemo ); } );
			Assert.AreEqual( "The protocol file contains the unlicensed node: replay_data", refused );
			Assert.AreEqual( 0, ProgramHarness.Logic.Protocol.Length );
			Assert.IsFalse( Screens().Contains( "|" ), "no node screen stays" );
			OpenAsMainDoes( path );
			Assert.AreEqual( 3, ProgramHarness.Logic.Protocol.Length, "the running program is in its demo period" );
		}

		[Test]
		public void Library_LoadsEveryFactoryNodeInTheDemoPeriodAndNoneOutside()
		{
			string file = Path.Combine( Application.StartupPath, "mobius_files/libraries/electrophysiology/main.xml" );
			NodeLibrary demo = new NodeLibrary( ProgramHarness.Logic.CopyProtection );
			Assert.IsNull( demo.LoadFromFile( file ) );
			CollectionAssert.AreEquivalent( Array.FindAll( CopyProtection.NodeKeyNames, delegate( string k ) { return k != "editor"; } ), demo.Keys );

			// As Main makes it, with no keys file; no demo period is granted.
			NodeLibrary outside = new NodeLibrary( new CopyProtection( DateTime.Parse( SvnInfo.DateAndTime ) ) );
			Assert.IsNull( outside.LoadFromFile( file ) );
			CollectionAssert.AreEquivalent( new string[] { "display_micrograph", "display_2x8_channels" }, outside.Keys );
		}
	}
}
