/*
 * Asks for the name of a phase to mark in the running workflow. PhaseName holds the entered text
 * once the dialog closes with OK.
 */
using System;
using System.Windows.Forms;

namespace ZenbeLor.Mobius
{
    /// <summary>
    /// Dialog that asks for a phase name.
    /// </summary>
    public partial class AnnotateDialog : Form
    {
        public AnnotateDialog()
        {
            InitializeComponent();
        }

        public string PhaseName
        {
            get { return phaseNameTextBox.Text; }
            set { phaseNameTextBox.Text = value; }
        }
    }
}
