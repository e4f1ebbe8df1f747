/*
 * Dialog whose OK or Cancel button sets DialogResult; the caller then reads the typed label and
 * the chosen realty through the two properties.
 */
using System;
using System.Windows.Forms;

namespace testCanApp
{
	/// <summary>
	/// Asks for the label of a resource and the realty to search it in.
	/// </summary>
	public class GetResource : Form
	{
		private TextBox textBoxGuid;
		private NumericUpDown numericRealty;
		private Button buttonOK;
		private Button buttonCancel;

		public GetResource(int numRealties)
		{
			InitializeComponent();
			// Realties are zero-based: 2 realties allow 0 or 1.
			this.numericRealty.Maximum = numRealties - 1;
		}

		public string ResourceGuid {
			get { return textBoxGuid.Text; }
		}

		public int Realty {
			get { return (int)numericRealty.Value; }
		}

		private void InitializeComponent()
		{
			this.textBoxGuid = new TextBox();
			this.numericRealty = new NumericUpDown();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			this.textBoxGuid.Location = new System.Drawing.Point(12, 12);
			this.textBoxGuid.Name = "textBoxGuid";
			this.textBoxGuid.Size = new System.Drawing.Size(160, 20);
			this.numericRealty.Location = new System.Drawing.Point(12, 38);
			this.numericRealty.Name = "numericRealty";
			this.numericRealty.Size = new System.Drawing.Size(160, 20);
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(12, 64);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Text = "OK";
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(97, 64);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "Cancel";
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(184, 99);
			this.Controls.Add(this.textBoxGuid);
			this.Controls.Add(this.numericRealty);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "GetResource";
			this.Text = "Get resource";
			this.ResumeLayout(false);
		}
	}
}
