/*
 * Dialog whose OK click handler copies both boxes into the public label and value fields as the
 * button closes it; after Cancel they stay null.
 */
using System;
using System.Windows.Forms;

namespace testCanApp
{
	/// <summary>
	/// Asks for the label and the value of a new string resource.
	/// </summary>
	public class NewResource : Form
	{
		public string label;
		public string value;
		private TextBox textBoxLabel;
		private TextBox textBoxValue;
		private Button buttonOK;
		private Button buttonCancel;

		public NewResource()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.textBoxLabel = new TextBox();
			this.textBoxValue = new TextBox();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			this.textBoxLabel.Location = new System.Drawing.Point(12, 12);
			this.textBoxLabel.Name = "textBoxLabel";
			this.textBoxLabel.Size = new System.Drawing.Size(160, 20);
			this.textBoxValue.Location = new System.Drawing.Point(12, 38);
			this.textBoxValue.Name = "textBoxValue";
			this.textBoxValue.Size = new System.Drawing.Size(160, 20);
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(12, 64);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(97, 64);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "Cancel";
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(184, 99);
			this.Controls.Add(this.textBoxLabel);
			this.Controls.Add(this.textBoxValue);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "NewResource";
			this.Text = "New resource";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		void buttonOK_Click(object sender, EventArgs e)
		{
			label = textBoxLabel.Text;
			value = textBoxValue.Text;
		}
	}
}
