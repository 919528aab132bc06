/*
 * Empty Windows Forms window, 300 by 300 and titled "Messages", that owns a component container
 * and releases it when disposed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using TFlex;
using TFlex.ComponentModel;
using TFlex.Configuration;
using TFlex.DesignParts;
using TFlex.Math;
using TFlex.Model;
using TFlex.Model.Data;
using TFlex.Model.Macro3D;
using TFlex.Tables;
using TFlex.UI;
using TFlex.Utils;
using TFlex.ZMotionAnalysis;
using TFlex.Model.Direct;
using TFlex.Model.Direct.Edges;
using TFlex.Model.Direct.Faces;
using TFlex.UI.Views.Manufacturing;
using KompasImport.Properties;

namespace KompasImport
{
	public class Messages : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components;
		
		public Messages()
		{
			
			//
			// Required for Windows Form Designer support
			//
			
			try {
				// If initialization throws, the partly built form is disposed before the exception
				// is rethrown, so no half-made window is left holding handles.
				InitializeComponent();
			}
			catch(Exception) {
				base.Dispose(true);
				throw;
			}
		}
		/// <summary>
		/// Releases the container created in InitializeComponent; the null check covers a failure
		/// before it was assigned.
		/// </summary>
		private void DisposeComponents()
		{
			if(components != null)
			{
				components.Dispose();
			}
			GC.KeepAlive(this);
		}
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.Size = new System.Drawing.Size(300,300);
			this.Text = "Messages";
			this.Padding = new System.Windows.Forms.Padding(0);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
		/// <summary>
		/// disposing is true for an explicit Dispose call. Owned components are released first, and
		/// base.Dispose still runs through finally if that fails.
		/// </summary>
		protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			if (disposing) 
			{
				try 
				{
					DisposeComponents();
				}
				finally
				{
					base.Dispose( disposing );
				}
			} 
			else
			{
				// When disposing is false, managed components are left alone and only the base
				// class cleans up.
				base.Dispose( disposing );
			}
		}
	}
}
