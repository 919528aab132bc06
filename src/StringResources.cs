/*
 * Reads localized strings from the embedded "KompasImport.Strings" resource table, creating one
 * shared ResourceManager on first use.
 */
using System;
using System.Reflection;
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
	class StringResources
	{
		static ResourceManager m_manager = null;
		/// <summary>
		/// Lazily creates the manager once and then returns the cached instance on every later
		/// call.
		/// </summary>
		static ResourceManager Manager()
		{
			if (m_manager == null)
			{
				m_manager = new ResourceManager( "KompasImport.Strings", System.Reflection.Assembly.GetExecutingAssembly() );
			}
			return m_manager;
		}
		/// <summary>
		/// Any exception becomes an empty string, while a missing id returns whatever GetString
		/// yields, which is null for an unknown key.
		/// </summary>
		public static string Get(String id)
		{
			string retValue;
			try
			{
				retValue = Manager().GetString( id );
			}
			catch (Exception)
			{
				retValue = "";
			}
			
			return retValue;
		}
	}
}
