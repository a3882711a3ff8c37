/*
 * Isolates a set of selected layers. Collect is called once per layer to record it as kept or
 * isolated and to apply the change to the layer record at once. Send then pipes the matching layer
 * commands through CommandPiper. The mode read from the user profile decides whether unselected
 * layers are turned off (0), frozen in viewports (1) or locked (2). If the current layer is among
 * the unselected ones, Send also makes the first selected layer current.
 */
using System.Collections;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.LayerManager {
class IsolateLayer
{
	public IsolateLayer(int layerMgrCtrlId, bool bInRibbon, bool bTilemode)
	{
		layerMgrCtrlId_ = layerMgrCtrlId;
		bInRibbon_ = bInRibbon;
		bTilemode_ = bTilemode;
		layerOnNames_ = new ArrayList();
		layerOffNames_ = new ArrayList();

		this.layerOnIds_ = new ObjectIdCollection();
		this.layerOffIds_ = new ObjectIdCollection();

		nISOVpState_ = this.ReadISO_Vpfreeze();
		bSwitchCLayer_ = false;

		short cvport = (short) Application.GetSystemVariable("CVPORT");
		// Mode 1 is demoted to 0 when tilemode is on or CVPORT is 1, so there the unselected
		// layers are switched off rather than frozen per viewport.
		if (bTilemode_ || cvport == 1)
		{
			if (nISOVpState_ == 1)			// don't change in LO
				nISOVpState_ = 0;			// Regulars off/on in model tab and layout tile
		}
	}

	public void Collect(LayerRecordImmediate lr, bool bSelected)
	{
		if (bSelected)
		{
			this.layerOnNames_.Add((string)lr.Name);
			this.layerOnIds_.Add(lr.ObjectId);

			// Only the first selected layer seen is kept, and Send uses it only when the current
			// layer was found unselected.
			if (this.firstSelectedLayer_ == null)
				this.firstSelectedLayer_ = (string)lr.Name;
		}
		else
		{
			if ((AbstractRecord.StatusType)lr.IsUsed == AbstractRecord.StatusType.kCurrent)
				this.bSwitchCLayer_ = true;

			this.layerOffNames_.Add((string)lr.Name);
			this.layerOffIds_.Add(lr.ObjectId);

		}

		// SkipSend is raised only for the edits below and is lowered again once they are applied.
		lr.SkipSend = true;
		if (bSelected)
		{
			lr.IsOn = true;
			lr.IsFrozen = false;
			if (this.nISOVpState_ == 2)		// in layout
				lr.IsLocked = false;
			if (this.nISOVpState_ == 1)		// in layout
				lr.ViewportVisibilityCurrent = false;
		}
		else
		{
			switch (nISOVpState_)
			{
				case 0:
					lr.IsOn = false;
					break;
				case 1:
					lr.ViewportVisibilityCurrent = true;
					break;
				case 2:
					lr.IsLocked = true;
					break;
				default:
					break;
			}
		}
		lr.SkipSend = false;
	}

	public void Send()
	{
		// With no unselected current layer, or no selected layer at all, the current layer is left
		// as it is.
		if (!this.bSwitchCLayer_)
			this.firstSelectedLayer_ = null;

		CommandPiper cp = new CommandPiper(layerMgrCtrlId_, bInRibbon_);

		// Make sure selected layers are turned ON/THAWED
		// To avoid the nesting calls of UpdateDatabase, 
		// don't use WorkingDatabase.LayerOnOff / WorkingDatabase.LayerFreezeThaw anymore
		// Use the following argument instead:
		cp.LayerFrozen(false, this.layerOnNames_, this.layerOnIds_);
		// Each queued command is flushed with Send before the next one is queued.
		cp.Send();
		cp.LayerOn(true, this.layerOnNames_);
		cp.Send();

		if (this.firstSelectedLayer_ != null)
		{
			// Make sure current layer is switched to a selected layer
			cp.LayerCurrent(firstSelectedLayer_);
			cp.Send();
		}

		switch (nISOVpState_)
		{
			case 0:
				cp.LayerOn(false, this.layerOffNames_);
				cp.Send();
				break;
			case 1:
				cp.VplayerFrozen(false, CommandPiper.VPType.kAll, this.layerOnNames_, this.layerOnIds_);
				cp.Send();
				cp.VplayerFrozen(true, CommandPiper.VPType.kAll, this.layerOffNames_, this.layerOffIds_);
				cp.Send();
				break;
			case 2:
				cp.LayerLocked(false, this.layerOnNames_);
				cp.Send();
				cp.LayerLocked(true, this.layerOffNames_);
				cp.Send();
				break;
			default:
				break;
		}
	}

    private int ReadISO_Vpfreeze()
    {
		int nval = 0;

		if (null != HostApplicationServices.Current)
		{
			IConfigurationSection editorSection = Application.UserConfigurationManager.OpenCurrentProfile().OpenSubsection("Dialogs");
			if (editorSection.ContainsSubsection("LayerTools"))
			{
				// The value defaults to 1 when the LayerTools subsection exists but lacks the
				// property. It stays 0 when there is no host application or no such subsection.
				nval = (int)editorSection.OpenSubsection("LayerTools").ReadProperty("ISO_Vpfreeze", 1);
			}
		}
		return nval;
	}

    private int layerMgrCtrlId_;
	private bool bInRibbon_;
	private bool bTilemode_;
	private int nISOVpState_;
	
	private ArrayList layerOnNames_;
	private ArrayList layerOffNames_;
	
	private string firstSelectedLayer_;
	private bool bSwitchCLayer_;

	private ObjectIdCollection layerOnIds_;
	private ObjectIdCollection layerOffIds_;
}

}
