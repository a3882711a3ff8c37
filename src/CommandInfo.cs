/*
 * Each new CommandInfo stores a command string with layer and regen data and adds itself to a
 * static pending list. QueueSend sends each pending command, followed by a newline, to the active
 * document for execution. It then empties the list and raises CommandsUnsentCleared.
 */
using System;
using System.Collections;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.AutoCAD.LayerManager
{
	internal class CommandInfo
	{
		/// <summary>
		/// Shared by all instances: the constructor fills it and QueueSend drains it.
		/// </summary>
		private static readonly ArrayList unsent_ = new ArrayList();

		private string command_;
		private int id_;
		private bool update_, bInRibbon_;
		private ObjectId layerId_;
		private ArrayList regenLayerIds_;
		private int regenFlags_;

		public CommandInfo(string command, int id, bool update, bool bInRibbon, ObjectId layerId, ArrayList regenLayerIds, int regenFlags)
		{
			command_ = command;
			id_ = id;
			update_ = update;
			bInRibbon_ = bInRibbon;
			layerId_ = layerId;
			regenLayerIds_ = regenLayerIds;
			regenFlags_ = regenFlags;
			// Constructing an instance is enough to queue its command.
			unsent_.Add(this);
		}

		public static event EventHandler CommandsUnsentCleared;
	
		/// <summary code='API'>
		/// Raises the CommandsUnsentCleared event
		/// </summary>
		public static void QueueSend()
		{
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			foreach (CommandInfo ci in unsent_)
				doc.SendStringToExecute(ci.command_ + "\n", true, false, true);
			// Clearing after sending stops the next QueueSend from sending the same commands
			// again.
			unsent_.Clear();

			if (CommandsUnsentCleared != null)
				CommandsUnsentCleared(null, null);
		}
	}
}
