/*
 * Turns layer changes into single -LAYER and -VPLAYER command lines. Each Layer… and Vplayer… call
 * overwrites the one pending line through Pipe, and Send queues it. Each Pipe therefore needs its
 * Send before the next Pipe, or the earlier line is lost.
 */
using System.Collections;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.LayerManager
{
	/// <summary>
	/// Builds one -LAYER / -VPLAYER command line at a time; Send() hands it on through CommandInfo.
	/// </summary>
	internal class CommandPiper
	{
		public enum VPType { kAll, kCurrent }

		private int layerMgrCtrlId_;
		private bool bInRibbon_;
		private string command_;

		public CommandPiper(int layerMgrCtrlId, bool bInRibbon)
		{
			layerMgrCtrlId_ = layerMgrCtrlId;
			bInRibbon_ = bInRibbon;
		}

		// "command option "name1,name2" suffix"; nothing when there is no layer
		public void Pipe(string command, string option, ICollection names, string suffix)
		{
			// An empty name list clears the pending line, so a later Send does nothing. For
			// example, "-LAYER", "OFF" and names A and B give -LAYER OFF "A,B".
			command_ = names.Count == 0 ? null
				: command + " " + option + " \"" + string.Join(",", names.Cast<object>()) + "\"" + suffix;
		}

		public void LayerOn(bool bOn, ArrayList names)
		{
			Pipe("-LAYER", bOn ? "ON" : "OFF", names, "");
		}

		public void LayerFrozen(bool bFrozen, ArrayList names, ObjectIdCollection ids)
		{
			Pipe("-LAYER", bFrozen ? "FREEZE" : "THAW", names, "");
		}

		public void LayerLocked(bool bLocked, ArrayList names)
		{
			Pipe("-LAYER", bLocked ? "LOCK" : "UNLOCK", names, "");
		}

		public void LayerCurrent(string name)
		{
			Pipe("-LAYER", "SET", new[] { name }, "");
		}

		public void VplayerFrozen(bool bFrozen, VPType type, ArrayList names, ObjectIdCollection ids)
		{
			// The viewport scope follows the quoted names, as in -VPLAYER FREEZE "A" ALL for kAll.
			Pipe("-VPLAYER", bFrozen ? "FREEZE" : "THAW", names, type == VPType.kAll ? " ALL" : " CURRENT");
		}

		public void Send()
		{
			if (null == command_)
				return;
			new CommandInfo(command_, layerMgrCtrlId_, true, bInRibbon_, ObjectId.Null, null, 0);
			// Cleared before queueing, so a second Send with no new Pipe stops at the null check.
			command_ = null;
			CommandInfo.QueueSend();
		}
	}
}
