using System;
using System.Collections;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal.PropertyInspector;

namespace Autodesk.AutoCAD.LayerManager
{
	internal class CommandInfo
	{
		public CommandInfo(string command, int id, bool update, bool bInRibbon, ObjectId layerId, ArrayList regenLayerIds, int regenFlags) { }

		public static event EventHandler CommandsUnsentCleared;
	
		/// <summary code='API'>
		/// Raises the CommandsUnsentCleared event
		/// </summary>
		public static void QueueSend()
		{
			if (CommandsUnsentCleared != null)
				CommandsUnsentCleared(null, null);
		}
	}
}
