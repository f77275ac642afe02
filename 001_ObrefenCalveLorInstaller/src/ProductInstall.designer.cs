using System;
using System.ComponentModel;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Wizard;

namespace Obrefen.CalveLor.Installer
{
	partial class ProductInstall
	{
		#region Private Delegates
		private delegate void FinalizeWorkDelegate(int result);
		#endregion // Private Delegates
		#region Private Properties
		private BackgroundWorker productInstallWorker;
		#endregion // Private Properties
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Disposes resources used by the control.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.productInstallWorker = new System.ComponentModel.BackgroundWorker();
			this.SuspendLayout();
			// 
			// productInstallWorker
			// 
			this.productInstallWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.ProductInstallWorkerDoWork);
			this.productInstallWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.ProductInstallWorkerRunWorkerCompleted);
			// 
			// ProductInstall
			// 
			this.Name = "ProductInstall";
			this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.ProductInstallQueryCancel);
			this.WizardBack += new System.EventHandler<WizardPageEventArgs>(this.ProductInstallWizardBack);
			this.Load += new System.EventHandler(this.ProductInstallLoad);
			this.WizardNext += new System.EventHandler<WizardPageEventArgs>(this.ProductInstallWizardNext);
			this.SetActive += new System.ComponentModel.CancelEventHandler(this.ProductInstallSetActive);
			this.ResumeLayout(false);

		}
	}
}
