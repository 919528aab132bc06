/*
 * Plugin factory that the host uses to create the plugin's Application object and to read its
 * fixed identifier and localized display name.
 */
using System;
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
	public class Factory : TFlex.PluginFactory
	{
		/// <summary>
		/// Passes itself to the new Application, so each call returns a separate instance tied to
		/// this factory.
		/// </summary>
		public override TFlex.Plugin CreateInstance()
		{
			return new Application( this );
		}
		public override System.Guid ID
		{
			get
			{
				// The same literal GUID is returned on every call.
				System.Guid retValue = new System.Guid( "{DACDB697-BCF1-4820-9A78-31219EE3BCF4}" );
				GC.KeepAlive(this);
				return retValue;
			}
		}
		public override string Name
		{
			get
			{
				// Yields an empty string if the resource lookup fails, so the name is never an
				// exception.
				string retValue = KompasImport.StringResources.Get( "IDS_AppName" );
				GC.KeepAlive(this);
				return retValue;
			}
		}
	}
}
